/*
 * Tests the timers and lockers of SELDANOR.Framework.Common.Utils in real time: a regular timer
 * that never overlaps its runs, a semaphore locker capping concurrent work, an ordered locker
 * running work in submission order, and a rounded timer firing on wall-clock multiples of its
 * interval.
 */
using System.Collections.Concurrent;
using SELDANOR.Framework.Common.Utils;

namespace SELDANOR.Framework.Common.Utils.Tests;

public class ConcurrencyTests
{
    [Fact]
    public async Task RegularTimerRunsWithoutOverlapUntilStopped()
    {
        var (running, overlapped, runs) = (0, false, new ConcurrentQueue<string>());
        // Each run takes 40 ms against a 30 ms interval, so any overlap would raise running above
        // 1 and set overlapped.
        var timer = new RegularIntervalTimerFactory().Create(TimeSpan.FromMilliseconds(30), async (token, parameters) =>
        {
            overlapped |= Interlocked.Increment(ref running) > 1;
            await Task.Delay(40, token);
            runs.Enqueue(parameters[0]);
            Interlocked.Decrement(ref running);
        });
        timer.Start("p");
        await Wait.ForAsync(() => runs.Count >= 3);
        timer.Stop();
        var count = runs.Count;
        await Task.Delay(150);

        Assert.False(overlapped);
        Assert.All(runs, p => Assert.Equal("p", p));
        // After Stop, only a run already under way may still finish, so the count grows by one at
        // most.
        Assert.InRange(runs.Count, count, count + 1);
    }

    [Fact]
    public async Task SemaphoreLockerCapsConcurrentWorkers()
    {
        var locker = new SemaphoreLocker(2, 5);
        var (running, max) = (0, 0);
        // Six 30 ms workers started at once must reach exactly two running together, the cap.
        await Task.WhenAll(Enumerable.Range(0, 6).Select(_ => locker.LockAsync(async () =>
        {
            var now = Interlocked.Increment(ref running);
            InterlockedMax(ref max, now);
            await Task.Delay(30);
            Interlocked.Decrement(ref running);
        })));
        Assert.Equal(2, max);
        Assert.Equal(5, locker.Lock(() => 5));
        Assert.Equal(6, await locker.LockAsync(() => Task.FromResult(6)));
        // An exception thrown by the work is rethrown to the caller of Lock.
        Assert.Throws<InvalidOperationException>(() => locker.Lock(() => throw new InvalidOperationException()));
        locker.Lock(() => { }); // the slot was given back
    }

    [Fact]
    public async Task OrderedLockerRunsWorkInSubmissionOrder()
    {
        var locker = new OrderedLocker();
        var order = new ConcurrentQueue<int>();
        // Work 1 sleeps 80 ms and work 2 only 1 ms, yet 1 is recorded first, the failing work
        // fails only its own task, and the synchronous Lock for 3 waits behind both.
        var first = locker.LockAsync(async () => { await Task.Delay(80); order.Enqueue(1); });
        var failing = locker.LockAsync(() => throw new InvalidOperationException());
        var second = locker.LockAsync(async () => { await Task.Delay(1); order.Enqueue(2); return 2; });
        locker.Lock(() => order.Enqueue(3));

        await first;
        await Assert.ThrowsAsync<InvalidOperationException>(() => failing);
        Assert.Equal(2, await second);
        Assert.Equal(4, locker.Lock(() => 4));
        Assert.Equal([1, 2, 3], order);
    }

    /// <summary>
    /// Raises target to value by compare-and-swap, retrying when another thread changed target
    /// between the read and the swap, and stopping once target is not below value.
    /// </summary>
    private static void InterlockedMax(ref int target, int value)
    {
        int seen;
        while ((seen = target) < value && Interlocked.CompareExchange(ref target, value, seen) != seen) { }
    }
}

/// <summary>
/// Runs alone: the runtime serves long timers late while other tests keep short timers busy.
/// </summary>
[CollectionDefinition(nameof(RoundedTimerTests), DisableParallelization = true)]
[Collection(nameof(RoundedTimerTests))]
public class RoundedTimerTests
{
    [Fact]
    public async Task RoundedTimerFiresOnMultiplesOfTheInterval()
    {
        var interval = TimeSpan.FromSeconds(1);
        var fired = new ConcurrentQueue<DateTime>();
        var thirdFire = new TaskCompletionSource();
        using var timer = new RoundedIntervalTimerFactory().Create(interval, (_, _) =>
        {
            fired.Enqueue(DateTime.UtcNow);
            if (fired.Count == 3) thirdFire.TrySetResult();
            return Task.CompletedTask;
        });
        // Started mid-slot, so a timer counting from Start would fire about half an interval off the clock.
        await Task.Delay(TimeSpan.FromTicks((interval.Ticks * 3 / 2 - DateTime.UtcNow.Ticks % interval.Ticks) % interval.Ticks));
        // The delay above lands Start half way into a slot: at 0.2 s past a second it waits (1.5 -
        // 0.2) mod 1 = 0.3 s, reaching 0.5 s.
        timer.Start();
        await thirdFire.Task.WaitAsync(TimeSpan.FromSeconds(5));

        // Up to 100 ms early (timer versus wall clock) or 400 ms late counts as on the boundary, once a slot.
        var slack = TimeSpan.FromMilliseconds(100).Ticks;
        Assert.All(fired, t => Assert.InRange((t.Ticks + slack) % interval.Ticks, 0, interval.Ticks / 2));
        Assert.Equal(fired.Count, fired.Select(t => (t.Ticks + slack) / interval.Ticks).Distinct().Count());
    }
}
