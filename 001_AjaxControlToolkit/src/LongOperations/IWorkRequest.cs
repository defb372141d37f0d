/*
 * Declares delegate shapes for queued work and thread-pool callbacks, and a cancellable
 * work-request contract.
 */
using System;

namespace AjaxControlToolkit.LongOperations
{
    public delegate void WorkRequestDelegate(object state, DateTime requestEnqueueTime);

    public interface IWorkRequest
    {
        bool Cancel();        
    }

    public delegate void ThreadPoolDelegate();

    
}
