using log4net;
using log4net.Config;
using SELDANOR.Framework.Common.Types.Interfaces;
using System.Threading.RateLimiting;

namespace SELDANOR.Framework.Common.Utils
{
    public partial class RSLog4NetLogger
    {
        /// <summary>
        /// Configures log4net from configFile (relative paths are read beside the program) and
        /// writes at most ratePerSecondLimit messages a second.
        /// </summary>
        public RSLog4NetLogger(int batchSize, int leadTimeMilisecs, string configFile, int ratePerSecondLimit)
            : base(null, batchSize, leadTimeMilisecs)
        {
            var repository = LogManager.GetRepository(typeof(RSLog4NetLogger).Assembly);
            XmlConfigurator.Configure(repository, new FileInfo(Path.Combine(AppContext.BaseDirectory, configFile)));
            _log = LogManager.GetLogger(typeof(RSLog4NetLogger).Assembly, typeof(RSLog4NetLogger));

            // A batch takes its tokens at once, so the bucket holds at least one batch.
            _tokenBucket = new TokenBucketRateLimiter(new TokenBucketRateLimiterOptions
            {
                TokenLimit = Math.Max(ratePerSecondLimit, batchSize),
                TokensPerPeriod = ratePerSecondLimit,
                ReplenishmentPeriod = TimeSpan.FromSeconds(1),
                QueueLimit = int.MaxValue,
                QueueProcessingOrder = QueueProcessingOrder.OldestFirst,
                AutoReplenishment = true
            });

            _logActions = new Dictionary<RSLogLevel, Action<string>>
            {
                [RSLogLevel.Debug] = _log.Debug,
                [RSLogLevel.Info] = _log.Info,
                [RSLogLevel.Warn] = _log.Warn,
                [RSLogLevel.Error] = _log.Error,
                [RSLogLevel.Critical] = _log.Fatal,
            };
            _flushTimeoutInMilisecs = leadTimeMilisecs;
        }
    }
}
