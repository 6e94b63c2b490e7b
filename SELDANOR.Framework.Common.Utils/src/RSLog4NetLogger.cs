/*
 * Logs through log4net by way of the LocalCache base. Log and LogAsync drop messages whose level
 * is disabled on the log4net logger, queue the rest as level and message pairs, and flush at once
 * only when asked. The cache hands batches to BulkLoadAsync, which waits on a token bucket for one
 * token per message, writes each message through the action mapped to its level, and then flushes
 * log4net.
 */
using log4net;
using SELDANOR.Framework.Common.Types.Interfaces;
using System.Threading.RateLimiting;

namespace SELDANOR.Framework.Common.Utils
{
    public partial class RSLog4NetLogger : LocalCache<(RSLogLevel level, string message)>, IRSLogger
    {
        private readonly log4net.ILog _log;
        private readonly TokenBucketRateLimiter _tokenBucket;

        private readonly Dictionary<RSLogLevel, Action<string>> _logActions;
        private readonly int _flushTimeoutInMilisecs;

        public override async Task BulkLoadAsync(IEnumerable<(RSLogLevel level, string message)> entities)
        {
            // Pairs whose level has no mapped action are dropped here and use up no token.
            var logRequests = entities.Where(e => _logActions.ContainsKey(e.level))
               .Select(e => (_logActions[e.level], e.message)).ToList();

            if (logRequests.Count == 0)
                return; // Nothing to log

            // Wait until the tokens are available issuing 1 token per request
            await _tokenBucket.AcquireAsync(logRequests.Count);

            foreach (var (action, message) in logRequests)
            {
                action(message);
            }

            // Waits at most _flushTimeoutInMilisecs for log4net's appenders to flush after each
            // batch.
            LogManager.Flush(_flushTimeoutInMilisecs);
        }

        public void Log(RSLogLevel level, string message, bool flush = false)
        {
            if (!IsLogLevelEnabled(level))
                return;

            Cache((level, message));

            if (flush)
                FlushAsync().GetAwaiter().GetResult();
        }

        public async Task LogAsync(RSLogLevel level, string message, bool flush = false)
        {
            if (!IsLogLevelEnabled(level))
                return;

            Cache((level, message));

            if (flush)
                await FlushAsync();
        }

        private bool IsLogLevelEnabled(RSLogLevel level)
        {
            // Critical maps to log4net's fatal level, and any other value counts as disabled, so
            // it is never cached.
            return level switch
            {
                RSLogLevel.Debug => _log.IsDebugEnabled,
                RSLogLevel.Info => _log.IsInfoEnabled,
                RSLogLevel.Warn => _log.IsWarnEnabled,
                RSLogLevel.Error => _log.IsErrorEnabled,
                RSLogLevel.Critical => _log.IsFatalEnabled,
                _ => false,
            };
        }
    }
}
