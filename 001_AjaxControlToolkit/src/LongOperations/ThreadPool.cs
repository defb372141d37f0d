/*
 * Runs WorkRequests on a pool of background threads, taking them from a FIFO list in posting
 * order. A single lock, _sync, guards the list and the counters and also serves as the monitor
 * that idle workers wait on. Start creates the initial workers once. PostRequest appends a
 * request, may add a worker, and pulses one waiter. In each worker, NextRequest takes the next
 * pending request and records the worker's thread under the request's ID. The request then runs
 * inside its captured ThreadInfo and is removed from the record afterwards. AbortWorkRequest uses
 * the same lock to reach a request either in the list or in that record.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace AjaxControlToolkit.LongOperations
{
    /// <summary>
    /// Runs posted work requests on named background threads. Start runs the initial workers; a
    /// request posted while none is idle starts another, up to the maximum.
    /// </summary>
    public class ThreadPool
    {
        /// <summary>
        /// Start tops up to this count. Workers already started by a PostRequest before Start count
        /// toward it.
        /// </summary>
        private readonly int _initialThreadCount;
        private readonly int _maxThreadCount;
        private readonly string _poolName;
        private readonly object _sync = new object();
        private readonly LinkedList<WorkRequest> _queue = new LinkedList<WorkRequest>();
        private readonly Dictionary<Guid, Thread> _running = new Dictionary<Guid, Thread>();
        private int _threadCount;
        /// <summary>
        /// The number of workers currently blocked in Monitor.Wait inside NextRequest.
        /// </summary>
        private int _idleCount;
        private bool _isStarted;

        public ThreadPool(int initialThreadCount, int maxThreadCount, string poolName)
        {
            _initialThreadCount = initialThreadCount;
            _maxThreadCount = maxThreadCount;
            _poolName = poolName;
        }

        public bool IsStarted
        {
            get { return _isStarted; }
        }

        public void Start()
        {
            lock (_sync)
            {
                if (_isStarted)
                    return;
                _isStarted = true;
                while (_threadCount < _initialThreadCount)
                {
                    StartWorker();
                }
            }
        }

        internal void PostRequest(WorkRequest request)
        {
            lock (_sync)
            {
                _queue.AddLast(request);
                // Example: with one idle worker and two queued requests, 1 < 2, so another worker
                // starts if the count is still below the maximum. With initial 1 and max 1, no
                // worker is ever added.
                if (_idleCount < _queue.Count && _threadCount < _maxThreadCount)
                {
                    StartWorker();
                }
                // If no worker is waiting, the pulse is lost. Nothing waits on it, though: a busy
                // worker checks the queue count before it waits again.
                Monitor.Pulse(_sync);
            }
        }

        /// <summary>
        /// Cancels a queued request, or aborts the thread of a running one. False for an unknown or
        /// finished request.
        /// </summary>
        public bool AbortWorkRequest(Guid workRequestID)
        {
            lock (_sync)
            {
                foreach (WorkRequest request in _queue)
                {
                    if (request.WorkRequestID == workRequestID)
                    {
                        return request.Cancel();
                    }
                }
                Thread thread;
                if (_running.TryGetValue(workRequestID, out thread))
                {
                    // The entry is removed before the abort, so a second call for the same ID
                    // returns false.
                    _running.Remove(workRequestID);
                    thread.Abort();
                    return true;
                }
                return false;
            }
        }

        private void StartWorker()
        {
            _threadCount++;
            Thread thread = new Thread(Work);
            // For example, "TEST_POOL #1".
            thread.Name = _poolName + " #" + _threadCount;
            thread.IsBackground = true;
            thread.Start();
        }

        private WorkRequest NextRequest()
        {
            lock (_sync)
            {
                while (true)
                {
                    // The loop rechecks after waking, because another worker may already have
                    // taken the request that caused the pulse.
                    while (_queue.Count == 0)
                    {
                        _idleCount++;
                        Monitor.Wait(_sync);
                        _idleCount--;
                    }
                    WorkRequest request = _queue.First.Value;
                    _queue.RemoveFirst();
                    // A cancelled request is skipped.
                    if (Interlocked.CompareExchange(ref request.state, WorkRequest.PROCESSED, WorkRequest.PENDING) == WorkRequest.PENDING)
                    {
                        // The thread is recorded while the lock is still held. AbortWorkRequest
                        // therefore finds the request either in the queue or here, never in
                        // neither.
                        _running[request.WorkRequestID] = Thread.CurrentThread;
                        return request;
                    }
                }
            }
        }

        private void Work()
        {
            while (true)
            {
                // An abort that arrives while the request is being removed is caught here too, so
                // the worker goes on.
                try
                {
                    WorkRequest request = NextRequest();
                    try
                    {
                        request.threadInfo.Run(Execute, request);
                    }
                    finally
                    {
                        lock (_sync)
                        {
                            // This runs whether the work finished, threw or was aborted.
                            _running.Remove(request.WorkRequestID);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // ResetAbort cancels the pending rethrow, so the thread goes back to
                    // NextRequest instead of ending.
                    Thread.ResetAbort();
                }
                catch (Exception)
                {
                    // An exception from the work ends that request only.
                }
            }
        }

        private static void Execute(object state)
        {
            WorkRequest request = (WorkRequest)state;
            // With an argument array, the delegate is invoked with the array's elements as its
            // arguments. Example: a one-element array holding null calls an Action<object> with
            // null. Otherwise the delegate is called as a WorkRequestDelegate.
            if (request.procArgs != null)
            {
                request.targetProc.DynamicInvoke(request.procArgs);
            }
            else
            {
                ((WorkRequestDelegate)request.targetProc)(request.procArg, request.timeStampStarted);
            }
        }
    }
}
