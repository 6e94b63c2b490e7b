/*
 * Drives LocalCache<int> through RecordingCache, which records each batch passed to BulkLoadAsync
 * and throws for batches a predicate picks. The tests cover full batches, flush and dispose
 * writing the rest, the lead time, dropped failed batches and the composite fan-out.
 */
using System.Collections.Concurrent;
using SELDANOR.Framework.Common.Utils;

namespace SELDANOR.Framework.Common.Utils.Tests;

public class LocalCacheTests
{
    private class RecordingCache(int batchSize, int leadTimeMilisecs, Func<int[], bool>? fails = null)
        : LocalCache<int>(null!, batchSize, leadTimeMilisecs)
    {
        public readonly ConcurrentQueue<int[]> Batches = new();

        public override Task BulkLoadAsync(IEnumerable<int> entities)
        {
            var batch = entities.ToArray();
            // A failing batch throws before it is recorded, so Batches holds only stored batches.
            if (fails?.Invoke(batch) == true)
                throw new InvalidOperationException("store failed");
            Batches.Enqueue(batch);
            return Task.CompletedTask;
        }
    }

    private static async Task WaitForAsync(Func<bool> condition)
    {
        // Polls every 50 ms for about 5 s, then asserts, so a timeout fails the test.
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    [Fact]
    public async Task BatchesFillThenFlushAndDisposeWriteTheRest()
    {
        // Batch size 3 with a 60 s lead time: seven items fill two batches at once, and 6 waits
        // for FlushAsync.
        var cache = new RecordingCache(3, 60_000);
        cache.Cache(Enumerable.Range(0, 7));
        await WaitForAsync(() => cache.Batches.Count == 2);

        await cache.FlushAsync();
        Assert.Equal(new[] { new[] { 0, 1, 2 }, new[] { 3, 4, 5 }, new[] { 6 } }, cache.Batches);

        cache.Cache(7);
        await cache.FlushAsync();
        cache.Cache(8);
        // Dispose writes 8, still pending after the flush of 7.
        cache.Dispose();
        Assert.Equal(new[] { 7, 8 }, cache.Batches.Skip(3).SelectMany(b => b));
    }

    [Fact]
    public async Task LeadTimeFlushesAQuietCache()
    {
        var cache = new RecordingCache(100, 200);
        cache.Cache(1);
        await WaitForAsync(() => cache.Batches.Count == 1);
    }

    [Fact]
    public async Task LeadTimeFlushesAStreamCountingFromItsFirstItem()
    {
        var cache = new RecordingCache(100, 500);
        // Items arrive every 200 ms, under the 500 ms lead time, so a timer restarted by each item
        // would never elapse during the loop.
        for (var i = 0; i < 8; i++, await Task.Delay(200))
            cache.Cache(i);
        Assert.NotEmpty(cache.Batches);
    }

    [Fact]
    public async Task FailedStoreDropsItsBatchAndCachingGoesOn()
    {
        // With batch size 2 the batch [0, 1] fails and is dropped, leaving 2 to 7, and Cache still
        // has to return within 5 s.
        var cache = new RecordingCache(2, 60_000, batch => batch.Contains(0) || batch.Contains(9));
        var caching = Task.Run(() => cache.Cache(Enumerable.Range(0, 8)));
        Assert.Same(caching, await Task.WhenAny(caching, Task.Delay(5000)));
        await cache.FlushAsync();
        Assert.Equal(Enumerable.Range(2, 6), cache.Batches.SelectMany(b => b));

        // A store failing while the flush drains is logged (no logger here) and the cache restarts.
        cache.Cache(9);
        // 9 fails while the flush drains, and 10 is then stored on its own.
        await cache.FlushAsync();
        cache.Cache(10);
        await cache.FlushAsync();
        Assert.Equal(10, cache.Batches.Last().Single());

        // A store that times out (TaskCanceledException) drops its batch the same way.
        var timedOut = new RecordingCache(2, 60_000, batch => batch.Contains(0) ? throw new TaskCanceledException() : false);
        caching = Task.Run(() => timedOut.Cache(Enumerable.Range(0, 8)));
        Assert.Same(caching, await Task.WhenAny(caching, Task.Delay(5000)));
        await timedOut.FlushAsync();
        Assert.Equal(Enumerable.Range(2, 6), timedOut.Batches.SelectMany(b => b));
    }

    [Fact]
    public async Task CompositeFansOutToEachCache()
    {
        var (a, b) = (new RecordingCache(10, 60_000), new RecordingCache(10, 60_000));
        // Cache, FlushAsync and InsertAsync each reach both caches.
        var composite = new LocalCacheComposite<int>(a, b);
        composite.Cache(new[] { 1, 2 });
        await composite.FlushAsync();
        await composite.InsertAsync(3);
        Assert.All(new[] { a, b }, c => Assert.Equal(new[] { 1, 2, 3 }, c.Batches.SelectMany(x => x)));
    }
}
