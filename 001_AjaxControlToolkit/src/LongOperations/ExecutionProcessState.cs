/*
 * Declares an empty state class, integer connection command codes, and a delegate that takes
 * string parameters.
 */
using System.Collections.Generic;

namespace AjaxControlToolkit.LongOperations
{
    public class ExecutionProcessState
    {
    }

   
    public enum ConnectionCommand
    {
        CONNECT = 0,
        DISCONNECT = 0x1,
        ABORT = 0x2,
        GETRESULT = 0x3,
    }

    public delegate void ExecuteDelegate(Dictionary<string, string> parametres);    
}
