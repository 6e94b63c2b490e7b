using System.Collections.Concurrent;
using System.Diagnostics;
using System.Timers;
using MoreLinq.Extensions;
using SELDANOR.Framework.Common.Types.Interfaces;
using Timer = System.Timers.Timer;

namespace SELDANOR.Framework.Common.Utils
{
    /// <summary>
    ///     IMPORTANT: This cache is designed to store entities. So when cached
    ///     the same entities will be inserted multiple times. Mind you this
    ///     could be problematic for some storage engines. You should always
    ///     replace instead of inserting.
    ///     This is an asynchronous implementation that has been designed to
    ///     limit the number of requests to the data store.
    ///     leadTimeMilisecs: is the maximum time interval permissible for an entity
    ///     to be cached before it is automatically sent to the data store.
    ///     batchSize: is the number of entities to send per request.
    /// </summary>
    public abstract class LocalCache<T> : ILocalCache<T>
    {
        protected readonly int _batchSize = -1;
        protected readonly int _leadTimeMilisecs = -1;
        protected readonly IRSLogger _logger;
        private int _disposed;
        private BlockingCollection<T> _setEntities;
        private CancellationTokenSource _setLoopCancellationTokenSource;
        private Task _setLoopTask;

        /// <summary>
        ///     Configures Cache flush event. Supports batching. Specified batch size
        ///     is limit. Batch will be flushed regardless whether lead time is expired
        ///     or not and regardless how many log entries have been cached.
        ///     Supports cache flushing before lead time has expired.
        /// </summary>
        /// <exception cref="Exception"></exception>
        public LocalCache(IRSLogger logger, int batchSize, int leadTimeMilisecs)
        {
            if (leadTimeMilisecs <= 0)
                throw new Exception("Please supply a positive value for leadTimeMilisecs");

            _logger = logger;
            _batchSize = batchSize;
            _leadTimeMilisecs = leadTimeMilisecs;
            _semaphoreLocker = new SemaphoreLocker(1, 10);
            _stopWatch = new Stopwatch();

            // The timer fires at least every 1000 ms, so a lead time of 200 ms still flushes only
            // after about one second.
            _leadTimeTimer = new Timer(Math.Max(1000, _leadTimeMilisecs)) { AutoReset = true };
            _leadTimeTimer.Elapsed +=
                async (sender, e) => await OnLeadTimeElapsedEvent(sender, e);
            _stopWatch.Start();
        }

        private Stopwatch _stopWatch { get; }
        private Timer _leadTimeTimer { get; }
        private SemaphoreLocker _semaphoreLocker { get; }

        /// <summary>
        ///     Caches the entity
        /// </summary>
        public virtual void Cache(T entity)
        {
            _semaphoreLocker.Lock(() =>
            {
                // The worker loop and its collection are created lazily on the first Cache after
                // construction or after a flush cleared them.
                if (_setEntities == null)
                {
                    _setEntities = InitCommitLoop();
                    // The stopwatch counts from the first item held; the lead-time check compares
                    // it to _leadTimeMilisecs.
                    _stopWatch.Restart();
                    _leadTimeTimer?.Start();
                }

                // The collection is bounded by _batchSize, so Add blocks while the worker has not
                // drained it, and this blocks inside the lock.
                _setEntities.Add(entity);
            });
        }

        /// <summary>
        ///     Caches the entities
        /// </summary>
        public void Cache(IEnumerable<T> entities)
        {
            foreach (var entity in entities)
                Cache(entity);
        }

        /// <summary>
        ///     The object must be locked in order to support concurrency.
        /// </summary>
        public async Task FlushAsync()
        {
            await _semaphoreLocker.LockAsync(async () =>
            {
                try
                {
                    if (_setLoopCancellationTokenSource != null)
                    {
                        // Cancelling makes the worker leave its consuming loop, write what it
                        // holds in batches, and clear the fields itself.
                        _setLoopCancellationTokenSource.Cancel();

                        // The worker nulls _setLoopTask as it ends, so the task is read once.
                        var setLoopTask = _setLoopTask;
                        if (setLoopTask != null)
                        {
                            if (!setLoopTask.IsCompleted)
                            {
                                try
                                {
                                    // A synchronous wait inside the lock, so no Cache call can add
                                    // items while the worker drains.
                                    setLoopTask.Wait();
                                }
                                catch (AggregateException ex)
                                {
                                    await (_logger?.LogAsync(RSLogLevel.Error, $"LocalCache.Flush Error. Exception={ex}") ?? Task.CompletedTask);
                                    await ClearAsync();
                                    return;
                                }
                            }

                            // A faulted loop may not have reached its own ClearAsync, so the
                            // fields are reset here for the next Cache.
                            if (setLoopTask.Status == TaskStatus.Faulted)
                                await ClearAsync();
                        }
                    }

                    _stopWatch?.Reset();
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("LocalCache.Flush worker failed", ex);
                }
            });
        }

        public abstract Task BulkLoadAsync(IEnumerable<T> entities);

        /// <summary>
        ///     Sets the local cache entities to the specified value, ignoring any
        ///     previously set values
        /// </summary>
        public virtual async Task SetAsync(IEnumerable<T> entities)
        {
            await BulkLoadAsync(entities);
        }

        /// <summary>
        ///     Sets the local cache entity to the specified value, ignoring any
        ///     previously set values
        /// </summary>
        public virtual async Task SetAsync(T entity)
        {
            await SetAsync(new[] { entity });
        }

        /// <summary>
        ///     Inserts the entities into the local cache and flushes them down to the database
        /// </summary>
        public virtual async Task InsertAsync(IEnumerable<T> entities)
        {
            await BulkLoadAsync(entities);
        }

        /// <summary>
        ///     Inserts the entity into the local cache and flushes it down to the database
        /// </summary>
        public virtual async Task InsertAsync(T entity)
        {
            await InsertAsync(new[] { entity });
        }

        /// <summary>
        ///     Updates the database with the supplied entities
        /// </summary>
        public virtual async Task UpdateAsync(IEnumerable<T> entities)
        {
            await BulkLoadAsync(entities);
        }

        /// <summary>
        ///     Updates the database with the supplied entity
        /// </summary>
        public virtual async Task UpdateAsync(T entity)
        {
            await UpdateAsync(new[] { entity });
        }

        /// <summary>
        /// Batches of _batchSize are written as they fill; on cancellation the rest is written in
        /// batches of at most _batchSize, e.g. 7 left with size 3 gives 3, 3, 1.
        /// </summary>
        private async Task CommitLoopAsync(CancellationTokenSource cancellationTokenSource)
        {
            var entities = new List<T>();

            while (true)
                try
                {
                    foreach (var entity in _setEntities.GetConsumingEnumerable(
                                 cancellationTokenSource.Token))
                    {
                        entities.Add(entity);

                        if (entities.Count >= _batchSize)
                        {
                            await BulkLoadAsync(entities);
                            entities.Clear();
                        }
                    }
                }
                catch (OperationCanceledException) when (cancellationTokenSource.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // A failed store, a timed-out one (TaskCanceledException) too, drops its batch
                    // and the worker goes on consuming, so Cache never blocks on a collection
                    // nobody drains.
                    _logger?.Log(RSLogLevel.Error, $"LocalCache.BulkLoad Error. Exception={ex}");
                    entities.Clear();
                }

            // Items still in the collection when cancellation hit are picked up here so they are
            // written rather than lost.
            var taken = new List<T>(_setEntities);
            entities.AddRange(taken);

            if (entities.Count > 0)
            {
                var batches = entities.Batch(_batchSize);

                foreach (var batch in batches)
                {
                    var batchList = batch.ToList();
                    try
                    {
                        await BulkLoadAsync(batchList);
                    }
                    catch (Exception ex)
                    {
                        // A failed store drops only its own batch here too, so the later ones are
                        // still written.
                        _logger?.Log(RSLogLevel.Error, $"LocalCache.BulkLoad Error. Exception={ex}");
                    }
                }
            }

            if (_leadTimeTimer != null)
            {
                _leadTimeTimer.Enabled = false;
                _leadTimeTimer.Stop();
            }

            _stopWatch.Stop();
            entities.Clear();
            while (_setEntities.TryTake(out _))
            {
            }

            _setEntities.Dispose();
            await ClearAsync();
        }

        /// <summary>
        ///     This method is NOT internally synchronized, because our lock
        ///     must NOT be taken by worker thread - consuming enumerator. That would
        ///     cause dead locking
        /// </summary>
        private BlockingCollection<T> InitCommitLoop()
        {
            // The bounded capacity equals the batch size, so at most one batch waits in the
            // collection besides the one being built.
            _setEntities = new BlockingCollection<T>(_batchSize);
            _setLoopCancellationTokenSource = new CancellationTokenSource();
            // The loop uses the collection held in the field, so ClearAsync must not null the
            // field while the loop runs.
            _setLoopTask = Task.Run(async () => await CommitLoopAsync(_setLoopCancellationTokenSource));
            return _setEntities;
        }

        /// <summary>
        /// Fields are nulled before disposal, so the next Cache sees null and starts a new loop.
        /// </summary>
        private async Task ClearAsync()
        {
            try
            {
                var setEntities = _setEntities;
                var setLoopTask = _setLoopTask;
                var setLoopCts = _setLoopCancellationTokenSource;

                _setEntities = null;
                _setLoopTask = null;
                _setLoopCancellationTokenSource = null;
                try
                {
                    setLoopCts?.Dispose();
                }
                catch (Exception ex)
                {
                    await (_logger?.LogAsync(RSLogLevel.Error, $"LocalCache.Clear CTS Dispose Error. Exception={ex}") ?? Task.CompletedTask);
                }

                try
                {
                    setEntities?.Dispose();
                }
                catch (Exception ex)
                {
                    await (_logger?.LogAsync(RSLogLevel.Error, $"LocalCache.Clear Entities Error. Exception={ex}") ?? Task.CompletedTask);
                }

                // If the loop faulted, observe it so it doesn’t linger
                if (setLoopTask != null && setLoopTask.IsFaulted) _ = setLoopTask.Exception;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error during LocalCache.Clear", ex);
            }
        }

        private async Task OnLeadTimeElapsedEvent(
            object sender,
            EventArgs e)
        {
            // Flushes once the first item held has waited the lead time, even while Cache calls
            // go on.
            if (_stopWatch.ElapsedMilliseconds >= _leadTimeMilisecs) await FlushAsync();
        }

        /// <summary>
        /// Only the first call runs; it cancels and awaits the worker, which still writes what it
        /// holds.
        /// </summary>
        private async Task ShutdownAsyncCore()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
                return;

            // Signal the worker loop to stop
            _setLoopCancellationTokenSource?.Cancel();

            // Wait for the worker loop
            if (_setLoopTask != null) await _setLoopTask.ConfigureAwait(false);

            try
            {
                _setLoopCancellationTokenSource?.Dispose();
            }
            catch
            {
                // ignored
            }

            _setLoopCancellationTokenSource = null;

            // IMPORTANT: we intentionally do NOT flush here.
            // The deriving class is responsible for flushing before calling Dispose, if desired.
        }

        public virtual void Dispose()
        {
            try
            {
                ShutdownAsyncCore().GetAwaiter().GetResult();
            }
            catch
            {
                // Swallow exceptions during Dispose
            }

            _leadTimeTimer?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
