using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.Framework.Common.Utils
{
    public sealed class RoundedIntervalTimer : IntervalTimerBase
    {
        public RoundedIntervalTimer(TimeSpan interval, Func<CancellationToken, string[], Task> callback)
            : base(interval, callback)
        {
        }

        public override void Start(params string[] parameters)
        {
            ScheduleNext(DateTime.MinValue, parameters);
        }

        /// <summary>
        /// Each run is aligned to the next multiple of the interval on the UTC clock rather than to
        /// when Start was called. A timer that fires a little before its slot still counts from the
        /// slot, so one slot never runs twice.
        /// </summary>
        private void ScheduleNext(DateTime slot, params string[] parameters)
        {
            if (_disposed == 1)
                return;

            var now = DateTime.UtcNow;
            var next = GetNextRoundedTime(now > slot ? now : slot, _interval);
            // Clamped at zero so a slightly late computation fires at once instead of failing.
            var due = Math.Max(0, (next - now).TotalMilliseconds);

            _timer = new Timer(async _ =>
                {
                    if (_cts.IsCancellationRequested || _disposed == 1)
                        return;

                    try
                    {
                        await _callback(_cts.Token, parameters);
                    }
                    catch
                    {
                    }

                    // Recomputed from the clock each time, so a long callback skips missed slots
                    // instead of running them late.
                    ScheduleNext(next, parameters);
                },
                null,
                TimeSpan.FromMilliseconds(due),
                Timeout.InfiniteTimeSpan);
        }

        private static DateTime GetNextRoundedTime(DateTime now, TimeSpan interval)
        {
            // Example: interval 5 min at 10:03 gives 10:08, rounded down to 10:05; at exactly
            // 10:05 it gives 10:10.
            var ticks = now.Ticks + interval.Ticks;
            var rounded = ticks - (ticks % interval.Ticks);
            return new DateTime(rounded, DateTimeKind.Utc);
        }
    }
}
