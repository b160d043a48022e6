using System;
using System.Threading.Tasks;

namespace RenraLin.Helpers
{
    /// <summary>
    /// Runs an async factory once, on first use of Task, and hands every caller the same task.
    /// The factory runs on the thread pool unless ExecuteOnCallingThread is given. With
    /// RetryOnFailure, a failed run is forgotten so that the next use of Task starts it again.
    /// </summary>
    public sealed class AsyncLazy<T>
    {
        readonly object _mutex = new object();
        readonly Func<Task<T>> _factory;
        Lazy<Task<T>> _instance;

        public AsyncLazy(Func<Task<T>> factory, AsyncLazyFlags flags = AsyncLazyFlags.None)
        {
            if (factory == null)
                throw new ArgumentNullException(nameof(factory));

            _factory = flags.HasFlag(AsyncLazyFlags.ExecuteOnCallingThread) ? factory : () => System.Threading.Tasks.Task.Run(factory);
            if (flags.HasFlag(AsyncLazyFlags.RetryOnFailure))
                _factory = RetryOnFailure(_factory);

            _instance = new Lazy<Task<T>>(_factory);
        }

        public bool IsStarted
        {
            get
            {
                lock (_mutex)
                    return _instance.IsValueCreated;
            }
        }

        public Task<T> Task
        {
            get
            {
                lock (_mutex)
                    return _instance.Value;
            }
        }

        Func<Task<T>> RetryOnFailure(Func<Task<T>> factory)
        {
            return async () =>
            {
                try
                {
                    return await factory();
                }
                catch
                {
                    lock (_mutex)
                        _instance = new Lazy<Task<T>>(_factory);
                    throw;
                }
            };
        }
    }
}
