/*
 * Holds one queued call: the delegate, its single argument or argument array, start timestamps, a
 * thread context captured at creation and a state that starts as pending. Both constructors store
 * the call and then run Initialize, and Cancel can move a pending request to cancelled atomically.
 */
using System;
using System.Security.Principal;
using System.Threading;

namespace AjaxControlToolkit.LongOperations
{

    internal class WorkRequest : IWorkRequest
    {

        internal const int PENDING = 0;
        internal const int PROCESSED = 1;
        internal const int CANCELLED = 2;
       
        public readonly Guid WorkRequestID = Guid.NewGuid();

        /// <summary>
        /// The state is an int so that Interlocked.CompareExchange can change it atomically.
        /// </summary>
        internal int state = PENDING;

        internal Delegate targetProc;
        internal object procArg;
        internal object[] procArgs;

        internal DateTime timeStampStarted;
        internal DateTime workingTime;

        // Initialize the Request variables and thread state from whatever is passed in.
        internal ThreadInfo threadInfo;
       
        /// <summary>
        /// Each constructor sets only one of procArg and procArgs and leaves the other null.
        /// </summary>
        public WorkRequest(WorkRequestDelegate cb, object arg,
            bool propogateThreadPrincipal, bool propogateCallContext, bool propogateHttpContext, bool propogateCASMarkers)
        {
            targetProc = cb;
            procArg = arg;
            procArgs = null;
            Initialize(propogateThreadPrincipal, propogateCallContext, propogateHttpContext, propogateCASMarkers);
        }

        public WorkRequest(Delegate cb, object[] args,
            bool propogateThreadPrincipal, bool propogateCallContext, bool propogateHttpContext, bool propogateCASMarkers)
        {
            targetProc = cb;
            procArg = null;
            procArgs = args;
            Initialize(propogateThreadPrincipal, propogateCallContext, propogateHttpContext, propogateCASMarkers);
        }

        private void Initialize(bool propogateThreadPrincipal,
            bool propogateCallContext, bool propogateHttpContext, bool propogateCASMarkers)
        {
            // Both timestamps get the same DateTime.Now value from a single read.
            workingTime = timeStampStarted = DateTime.Now;
            // Runs on the thread that creates the request, and the four flags are passed to
            // ThreadInfo.Capture unchanged.
            threadInfo = ThreadInfo.Capture(propogateThreadPrincipal, propogateCallContext, propogateHttpContext, propogateCASMarkers);
        }

        public string GetResult()
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns true only for the call that moves the state from PENDING to CANCELLED. A request
        /// already processed or cancelled keeps its state, and the call returns false.
        /// </summary>
        public bool Cancel()
        {
            // Note that we avoid changing state if it has already completed
            return Interlocked.CompareExchange(ref state, CANCELLED, PENDING) == PENDING;
        }
    }
}
