/*
 * Tests ThreadPool with one worker (initial and max both 1), so requests run one at a time in
 * posting order. The tests observe them through ManualResetEvents with five-second waits. The
 * alias is needed because System.Threading also has a ThreadPool.
 */
using System;
using System.Threading;
using AjaxControlToolkit.LongOperations;
using Xunit;
using ThreadPool = AjaxControlToolkit.LongOperations.ThreadPool;

namespace ControlToolkitExtended.Tests
{
    public class ThreadPoolTests
    {
        private static WorkRequest Request(WorkRequestDelegate work, object arg)
        {
            return new WorkRequest(work, arg, true, true, true, true);
        }

        private static ThreadPool StartedPool()
        {
            ThreadPool pool = new ThreadPool(1, 1, "TEST_POOL");
            pool.Start();
            return pool;
        }

        [Fact]
        public void PostedRequestRunsWithItsArgument()
        {
            ThreadPool pool = StartedPool();
            object received = null;
            ManualResetEvent done = new ManualResetEvent(false);
            pool.PostRequest(Request((state, enqueued) => { received = state; done.Set(); }, "argument"));

            Assert.True(done.WaitOne(5000));
            Assert.Equal("argument", received);
        }

        [Fact]
        public void AbortingARunningRequestStopsItAndTheWorkerGoesOn()
        {
            ThreadPool pool = StartedPool();
            ManualResetEvent started = new ManualResetEvent(false);
            ManualResetEvent next = new ManualResetEvent(false);
            bool finished = false;
            // UpdatePanelExtender posts its work in this form: a delegate with an argument array.
            Action<object> work = state => { started.Set(); Thread.Sleep(10000); finished = true; };
            // A one-element array matches the single parameter of the Action<object>, which is
            // then called with null.
            WorkRequest running = new WorkRequest(work, new object[1], true, true, true, true);
            pool.PostRequest(running);
            Assert.True(started.WaitOne(5000));

            Assert.True(pool.AbortWorkRequest(running.WorkRequestID));
            // With one worker, this request can run only if the aborted worker survived the abort.
            pool.PostRequest(Request((state, enqueued) => next.Set(), null));

            Assert.True(next.WaitOne(5000));
            Assert.False(finished);
            // The ID left the running record when it was aborted, so a second abort is refused.
            Assert.False(pool.AbortWorkRequest(running.WorkRequestID));
        }

        [Fact]
        public void CancelledQueuedRequestNeverRunsAndUnknownIDsAreRefused()
        {
            ThreadPool pool = StartedPool();
            ManualResetEvent release = new ManualResetEvent(false);
            ManualResetEvent started = new ManualResetEvent(false);
            ManualResetEvent last = new ManualResetEvent(false);
            bool cancelledRan = false;
            // This request holds the only worker until release is set, so the next post stays
            // queued.
            pool.PostRequest(Request((state, enqueued) => { started.Set(); release.WaitOne(); }, null));
            Assert.True(started.WaitOne(5000));
            WorkRequest queued = Request((state, enqueued) => cancelledRan = true, null);
            pool.PostRequest(queued);

            Assert.True(pool.AbortWorkRequest(queued.WorkRequestID));
            Assert.False(pool.AbortWorkRequest(Guid.NewGuid()));
            release.Set();
            // Requests run in posting order, so the cancelled one would have run before this one.
            // Seeing cancelledRan still false once last is set shows it was skipped.
            pool.PostRequest(Request((state, enqueued) => last.Set(), null));

            Assert.True(last.WaitOne(5000));
            Assert.False(cancelledRan);
        }
    }
}
