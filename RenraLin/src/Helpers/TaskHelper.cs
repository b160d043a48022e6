/*
 * Lets a task run without being awaited at the call site, sending its exception to a per-call
 * handler and to an optional process-wide one.
 */
using System;
using System.Threading.Tasks;

namespace RenraLin.Helpers
{
    public static class TaskHelper
    {
        private static Action<Exception> _globalOnException;
        
        public static void SetGlobalOnExceptionForSafeFireAndForgetMethod(Action<Exception> onException)
        {
            _globalOnException = onException;
        }

        public static async void SafeFireAndForget(this Task task, Action<Exception> onException = null, bool continueOnCapturedContext = false)
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception ex) when (onException != null || _globalOnException != null)
            {
                // Both handlers run, the per-call one first; if neither is set, the filter fails
                // and the exception escapes this async void method.
                onException?.Invoke(ex);
                _globalOnException?.Invoke(ex);
            }
        }
    }
}
