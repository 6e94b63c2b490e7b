/*
 * Runs the callback once at once and then again each time the previous run has finished. Runs
 * never overlap, and the interval counts from the end of one run to the start of the next: with 10
 * s and a 3 s callback, runs start at 0, 13 and 26 s.
 */
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.Framework.Common.Utils
{
    public sealed class RegularIntervalTimer : IntervalTimerBase
    {
        public RegularIntervalTimer(TimeSpan interval, Func<CancellationToken, string[], Task> callback)
            : base(interval, callback)
        {
        }

        public override void Start(params string[] parameters)
        {
            ScheduleNext(TimeSpan.Zero, parameters);
        }

        private void ScheduleNext(TimeSpan dueTime, params string[] parameters)
        {
            if (_disposed == 1)
                return;

            // Each timer fires only once because its period is infinite, and the next one is
            // created after the callback.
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
                        // swallow exceptions from callback
                    }

                    ScheduleNext(_interval, parameters);
                },
                null,
                dueTime,
                Timeout.InfiniteTimeSpan);
        }
    }
}
