using System;

namespace AjaxControlToolkit
{
    /// <summary>
    /// The UpdatePanelExtenderEventArgs class represents the event data
    /// for the result of an execution
    /// </summary>
    [Serializable]
    public class UpdatePanelExtenderEventArgs : EventArgs, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Serialized under the key "ExecutionResult" and read back under the same key by the
        /// deserialization constructor.
        /// </summary>
        private readonly string _executionResult;
        private readonly System.DateTime _startExecutionTime;
        private readonly System.DateTime _stopExecutionTime;
        private readonly ExecutionResultState _executionResultState;
        /// <summary>
        /// Never assigned; the TotalSeconds property derives its value from
        /// ExecutionTime instead.
        /// </summary>
        private readonly int _totalSeconds;

        /// <summary>
        /// Initialize a new instance of UpdatePanelExtenderEventArgs.
        /// </summary>
        public UpdatePanelExtenderEventArgs()
        {
            _executionResult = "";
            _executionResultState = ExecutionResultState.Undefined;
            // Start and stop are read separately, so ExecutionTime can be a few ticks above zero
            // rather than exactly zero.
            _startExecutionTime = DateTime.Now;
            _stopExecutionTime = DateTime.Now;
        }

        /// <summary>
        /// The stop time is read back as stored, so ExecutionTime keeps the duration it had.
        /// </summary>
        protected UpdatePanelExtenderEventArgs(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            _executionResult = info.GetString("ExecutionResult");
            _executionResultState = (ExecutionResultState)info.GetInt32("ExecutionResultState");
            _startExecutionTime = info.GetDateTime("StartExecutionTime");

            // The key name must match the one written in GetObjectData, or GetDateTime throws
            // a SerializationException.
            _stopExecutionTime = info.GetDateTime("StopExecutionResult");
        }

        /// <summary>
        /// Initialize a new instance of UpdatePanelExtenderEventArgs.
        /// </summary>
        /// <param name="executionResult">The result of execution</param>
        public UpdatePanelExtenderEventArgs(string executionResult, DateTime startExecutionTime, ExecutionResultState executionResultState)
        {
            _executionResult = executionResult;
            _startExecutionTime = startExecutionTime;
            _executionResultState = executionResultState;
            // The stop time is fixed when the object is built, so create the instance right after
            // the work finishes to measure its duration.
            _stopExecutionTime = DateTime.Now;
        }

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {

            // Writes the stored stop time for every state; the constructor above reads it back.
            info.SetType(typeof(UpdatePanelExtenderEventArgs));
            info.AddValue("ExecutionResult", _executionResult);

            info.AddValue("StartExecutionTime", _startExecutionTime);

            info.AddValue("ExecutionResultState", (int)_executionResultState);

            info.AddValue("StopExecutionResult", _stopExecutionTime);
        }

        /// <summary>
        /// Get the execution result
        /// </summary>
        public string ExecutionResult
        {
            get
            {
                return _executionResult;
            }
        }

        /// <summary>
        /// Get the time of the 
        /// exection start
        /// </summary>
        public DateTime StartExecutionTime
        {
            get
            {
                return _startExecutionTime;
            }
        }

        /// <summary>
        /// Get the execution duration
        /// time
        /// </summary>
        public TimeSpan ExecutionTime
        {
            get
            {
                return _stopExecutionTime - _startExecutionTime;
            }
        }

        /// <summary>
        /// Get the execution result state
        /// </summary>
        public ExecutionResultState ExecutionResultState
        {
            get
            {
                return _executionResultState;
            }
        }

        /// <summary>
        /// Get Total execution seconds
        /// </summary>
        public int TotalSeconds
        {
            get
            {
                // The cast truncates toward zero, so a duration of 2.9 seconds gives 2.
                return (int)(ExecutionTime.TotalSeconds);
            }
        }
    }
}
