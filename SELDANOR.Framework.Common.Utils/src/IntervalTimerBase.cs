/*
 * Base for timers that run a callback on a positive interval, passing it a cancellation token and
 * the parameters given to Start. Subclasses create _timer in Start. Stop, which Dispose also
 * calls, cancels the token and disposes the timer.
 */
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.Framework.Common.Utils
{
    public abstract class IntervalTimerBase : IIntervalTimer
    {
        protected readonly TimeSpan _interval;
        protected readonly Func<CancellationToken, string[], Task> _callback;
        protected CancellationTokenSource _cts = new CancellationTokenSource();
        protected Timer _timer;
        protected int _disposed = 0;

        protected IntervalTimerBase(TimeSpan interval, Func<CancellationToken, string[], Task> callback)
        {
            if (interval <= TimeSpan.Zero)
                throw new ArgumentException("Interval must be positive.", nameof(interval));
            _interval = interval;
            _callback = callback ?? throw new ArgumentNullException(nameof(callback));
        }

        public abstract void Start(params string[] parameters);

        public void Stop()
        {
            // Only the first call gets past this exchange, so later Stop or Dispose calls return
            // at once.
            if (Interlocked.Exchange(ref _disposed, 1) == 1)
                return;

            var cts = Interlocked.Exchange(ref _cts, new CancellationTokenSource());
            cts.Cancel();
            cts.Dispose();
            _timer?.Dispose();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
