namespace SELDANOR.Framework.Common.Utils
{
    /// <summary>
    /// Serializes operations in submission order while allowing async work.
    /// Safe for synchronous call sites; still awaited by async methods elsewhere.
    /// </summary>
    public sealed class OrderedLocker
    {
        private readonly object _sync = new object();
        private Task _last = Task.CompletedTask;

        /// <summary>Runs the action under strict ordering (synchronous API).</summary>
        public void Lock(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            // Chain the action onto the end of the existing chain
            Task next;
            // Only the append to the chain is locked; the work itself runs outside the lock.
            lock (_sync)
            {
                // ExecuteSynchronously runs the action on the thread completing the previous item,
                // keeping submission order without a scheduler hop.
                next = _last.ContinueWith(_ => action(),
                    System.Threading.CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
                // A faulted item does not stop the chain; the next continuation still runs because
                // no continuation option filters on the prior status.
                _last = next;
            }

            // Block synchronously until this specific item completes
            next.GetAwaiter().GetResult(); // throws if the action throws
        }

        /// <summary>Runs a function under strict ordering and returns its result (synchronous API).</summary>
        public T Lock<T>(Func<T> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));

            Task<T> next;
            lock (_sync)
            {
                next = _last.ContinueWith(_ => func(),
                    System.Threading.CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
                _last = next;
            }

            return next.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Async version for methods that want to await (and to serialize non-async regions too).
        /// </summary>
        public Task LockAsync(Func<Task> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));

            Task next;
            lock (_sync)
            {
                // Unwrap makes the chain wait for the returned task, not just for func to start,
                // so async work also stays in order.
                next = _last.ContinueWith(_ => func(),
                        System.Threading.CancellationToken.None,
                        TaskContinuationOptions.ExecuteSynchronously,
                        TaskScheduler.Default)
                    .Unwrap();
                _last = next;
            }

            return next;
        }

        /// <summary>Async version returning a value.</summary>
        public Task<T> LockAsync<T>(Func<Task<T>> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));

            Task<T> next;
            lock (_sync)
            {
                next = _last.ContinueWith(_ => func(),
                        System.Threading.CancellationToken.None,
                        TaskContinuationOptions.ExecuteSynchronously,
                        TaskScheduler.Default)
                    .Unwrap();
                _last = next;
            }

            return next;
        }
    }
}
