using System;
using AjaxControlToolkit;
using AjaxControlToolkit.LongOperations;

namespace AjaxControlToolkit.LongOperations
{
    /// <summary>
    /// Base class for the provider of the long operations executor service
    /// </summary>
    public class LongOperationExecutor
    {
        private string _contentControlID;
        private bool _trobberID;

        /// <summary>
        /// Gets or Sets the Content control ID that will be updated in the success callback
        /// </summary>
        public string ContentControlID
        {
            get { return _contentControlID; }
            set { _contentControlID = value; }
        }

        /// <summary>
        /// Gets or sets the Trobber control ID of picture to show during background processing
        /// </summary>
        public bool TrobberID
        {
            get { return _trobberID; }
            set { _trobberID = value; }
        }

        /// <summary>
        /// Push the work to the executor
        /// </summary>
        /// <param name="executionFunction">The delegate that points to a procedure running asynchronously</param>
        /// <returns>The guid for the created process</returns>
        public Guid PushExecutingProcess(ExecuteDelegate executionFunction)
        {

            // Always returns Guid.Empty; no process is queued here.
            return Guid.Empty; 
        }

        /// <summary>
        /// Gets the current state for a
        /// execution
        /// </summary>
        public void GetState()
        {

        }
    }
}
