/*
 * Returns a new RoundedIntervalTimer per call, which aligns its runs to multiples of the interval
 * on the UTC clock.
 */
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.Framework.Common.Utils
{
    public class RoundedIntervalTimerFactory : IIntervalTimerFactory
    {
        public IIntervalTimer Create(
            TimeSpan interval,
            Func<CancellationToken, string[], Task> callback)
        {
            return new RoundedIntervalTimer(interval, callback);
        }
    }
}
