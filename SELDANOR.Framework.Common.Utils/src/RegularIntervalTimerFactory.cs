/*
 * Returns a new RegularIntervalTimer per call; its base constructor rejects a nonpositive interval
 * or a null callback.
 */
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.Framework.Common.Utils
{
    public class RegularIntervalTimerFactory : IIntervalTimerFactory
    {
        public IIntervalTimer Create(
            TimeSpan interval,
            Func<CancellationToken, string[], Task> callback)
        {
            return new RegularIntervalTimer(interval, callback);
        }
    }
}
