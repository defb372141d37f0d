/*
 * Captures chosen parts of the posting thread's context and replays them around a callback on
 * another thread. Capture records the principal and HttpContext.Current when asked, and a
 * compressed stack for the CAS markers. If the stack can't be captured, it captures the execution
 * context instead. Run nests the work in layers: the execution context outermost, then the
 * compressed stack, then RunApplied. RunApplied swaps in the principal and HttpContext and
 * restores the worker's own values afterwards. Each Run works on copies of the captured contexts,
 * so one ThreadInfo can be run more than once.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Web;

namespace AjaxControlToolkit.LongOperations
{
    /// <summary>
    /// The parts of a posting thread's context that a work request carries to the worker that runs
    /// it: the principal, the logical call context, HttpContext.Current and the CAS markers.
    /// </summary>
    internal class ThreadInfo
    {
        /// <summary>
        /// Each flag is kept apart from its value so that a null principal or HttpContext that was
        /// captured is still applied, while one that wasn't captured leaves the worker's value
        /// alone.
        /// </summary>
        private bool _hasPrincipal;
        private IPrincipal _principal;
        private bool _hasHttpContext;
        private HttpContext _httpContext;
        private ExecutionContext _executionContext;
        private CompressedStack _compressedStack;

        public static ThreadInfo Capture(bool propogateThreadPrincipal, bool propogateCallContext, bool propogateHttpContext, bool propogateCASMarkers)
        {
            ThreadInfo info = new ThreadInfo();
            if (propogateThreadPrincipal)
            {
                info._hasPrincipal = true;
                info._principal = Thread.CurrentPrincipal;
            }
            if (propogateHttpContext)
            {
                info._hasHttpContext = true;
                info._httpContext = HttpContext.Current;
            }
            if (propogateCASMarkers)
            {
                try
                {
                    info._compressedStack = CompressedStack.Capture();
                }
                catch (NotSupportedException)
                {
                    // The markers then travel with the captured execution context.
                    propogateCallContext = true;
                }
            }
            // This check comes after the CAS step, because a failed stack capture turns it on.
            if (propogateCallContext)
            {
                info._executionContext = ExecutionContext.Capture();
            }
            return info;
        }

        /// <summary>Runs the work with the captured context applied, and removes it afterwards.</summary>
        public void Run(ContextCallback work, object state)
        {
            // This is the innermost layer; the wrappers below only add contexts around it.
            ContextCallback applied = delegate(object s) { RunApplied(work, s); };
            if (_compressedStack != null)
            {
                // The wrapper calls this copy rather than applied itself, because applied is
                // reassigned on the next line and would otherwise end up calling itself.
                ContextCallback inner = applied;
                applied = delegate(object s) { CompressedStack.Run(_compressedStack.CreateCopy(), inner, s); };
            }
            if (_executionContext != null)
            {
                ExecutionContext.Run(_executionContext.CreateCopy(), applied, state);
            }
            else
            {
                applied(state);
            }
        }

        private void RunApplied(ContextCallback work, object state)
        {
            // The worker's own values are saved first and always restored in finally. Without
            // that, one request's principal or HttpContext would stay on the pooled thread for the
            // next request.
            IPrincipal principal = Thread.CurrentPrincipal;
            HttpContext httpContext = HttpContext.Current;
            try
            {
                if (_hasPrincipal)
                    Thread.CurrentPrincipal = _principal;
                if (_hasHttpContext)
                    HttpContext.Current = _httpContext;
                work(state);
            }
            finally
            {
                Thread.CurrentPrincipal = principal;
                HttpContext.Current = httpContext;
            }
        }
    }
}
