/*
 * Runs a delegate while holding one slot of a SemaphoreSlim, so at most the constructor's count of
 * workers run at once across every Lock and LockAsync call on one instance. Each method waits in
 * timed attempts, retrying until a slot is free, then runs the worker and gives the slot back in
 * finally, even when the worker throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SELDANOR.Framework.Common.Utils;

public sealed class SemaphoreLocker
    {
        /// <summary>
        /// Length of each single wait attempt, not a total timeout: the retry loops keep waiting
        /// until a slot is won.
        /// </summary>
        private int _lockWaitInMilisecs;
        private readonly SemaphoreSlim _semaphore;

        public SemaphoreLocker(int maxCount, int lockWaitInMilisecs)
        {
            _lockWaitInMilisecs = lockWaitInMilisecs;
            // maxCount is the initial count, the number of workers that may hold a slot at the
            // same time; 1 makes every call mutually exclusive.
            _semaphore = new SemaphoreSlim(maxCount);
        }

        public void Lock (Action worker)
        {
            // Becomes true only once Wait succeeds, so finally releases exactly the slot taken
            // here, and nothing if the wait itself threw.
            bool lockTaken = false;
            try
            {
                do
                {
                    // A timed-out attempt returns false and the loop simply tries again, so the
                    // call only returns after a slot has been acquired.
                    lockTaken = _semaphore.Wait(TimeSpan.FromMilliseconds(_lockWaitInMilisecs));
                }while (!lockTaken) ;
                worker.Invoke();
            }
            finally
            {
                if(lockTaken)
                {
                    _semaphore.Release();
                }
            }
        }

        public async Task LockAsync(Func<Task> worker)
        {
            var isTaken = false;
            try
            {
                do
                {
                    isTaken = await _semaphore.WaitAsync(TimeSpan.FromMilliseconds(_lockWaitInMilisecs));
                } while (!isTaken);
                // The slot stays held across this await until the worker's task completes, so
                // asynchronous work runs entirely inside the lock.
                await worker.Invoke();
            }
            finally
            {
                if (isTaken)
                {
                    _semaphore.Release();
                }
            }
        }

        public T Lock<T>(Func<T> worker)
        {
            bool lockTaken=false;
            try
            {
                do
                {
                    lockTaken = _semaphore.Wait(TimeSpan.FromMilliseconds(_lockWaitInMilisecs));
                } while (!lockTaken);
                // The worker's result is produced before finally runs, so the slot is released
                // only after the value has been computed.
                return worker.Invoke();
            }
            finally
            {
                if (lockTaken)
                {
                    _semaphore.Release();
                }
            }
        }

        public async Task<T> LockAsync<T>(Func<Task<T>> worker)
        {
            bool isTaken = false;
            try
            {
                do
                {
                    isTaken = await _semaphore.WaitAsync(TimeSpan.FromMilliseconds(_lockWaitInMilisecs));
                } while (!isTaken);
                return await worker.Invoke();
            }
            finally
            {
                if (isTaken)
                {
                    _semaphore.Release();
                }
            }
        }
    }
