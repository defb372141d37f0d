namespace AjaxControlToolkit.LongOperations
{
    /// <summary>
    /// The connection protocol is used for notifiying changes
    /// in the state of the long operation executing.
    /// </summary>
    public static class ConnectionProtocol
    {
        /// <summary>
        /// Query parameter names. Changing them breaks callers that use the current names.
        /// </summary>
        public static string PROTOCOL_GET_PARAMETER_NAME = "cpsp";
        public static string CLIENT_GUID_PARAMETER_NAME = "cid";
    }
}
