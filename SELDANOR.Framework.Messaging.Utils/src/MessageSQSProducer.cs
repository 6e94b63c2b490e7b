using Amazon.Runtime;
using Amazon.SQS;
using Amazon.SQS.Model;
using MoreLinq;
using Newtonsoft.Json;
using Polly;
using Polly.RateLimiting;
using Polly.Retry;
using Polly.Timeout;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Common.Utils;
using SELDANOR.Framework.Messaging.Interface;
using SELDANOR.Framework.Messaging.Types;
using System.Net;
using System.Threading.RateLimiting;

namespace SELDANOR.Framework.Messaging.Utils
{
    public class MessageSQSProducer : LocalCache<QueueMessage>, IMessageProducer
    {
        private readonly string _queueUrl;
        private readonly IAmazonSQS _SQSClient;
        private readonly IMessageRequestVisitor<SendMessageBatchRequestEntry> _requestVisitor;
        private readonly int _maxProducerBatchSize;
        private readonly TokenBucketRateLimiter _rateLimiter;
        private readonly ResiliencePipeline<SendMessageBatchResponse> _pipeline;

        public MessageSQSProducer(IRSLogger logger, IAmazonSQS SQSClient, string queueUrl,
                                  int localBufferSize,
                                  int maxProducerBatchSize,
                                  int maxProducerRequestsPerSec, int leadTimeMilisecs, IMessageRequestVisitor<SendMessageBatchRequestEntry> requestConfigurator) : base(logger, localBufferSize, leadTimeMilisecs)
        {
            _SQSClient = SQSClient;
            _queueUrl = queueUrl;
            _maxProducerBatchSize = maxProducerBatchSize;
            _requestVisitor = requestConfigurator;

            // Smart token calculation for edge cases
            const int replenishPeriodMs = 100; // 10x per second, or more often for the rest of the rate

            // Handle rates under 10/sec with special care
            bool isLowRate = maxProducerRequestsPerSec < (1000 / replenishPeriodMs);
            // A rate of zero or less makes these options invalid; zero gives an infinite period
            // and the limiter rejects a zero token limit.
            var replenishmentTime = isLowRate
                ? TimeSpan.FromMilliseconds(1000.0 / maxProducerRequestsPerSec)  // Single token every N ms
                : TimeSpan.FromMilliseconds(1000.0 * (maxProducerRequestsPerSec / (1000 / replenishPeriodMs)) / maxProducerRequestsPerSec); // Batch tokens, sooner when the rate is not a multiple of 10

            int tokensPerTick = isLowRate
                ? 1                                                            // One token per period
                : maxProducerRequestsPerSec / (1000 / replenishPeriodMs);       // Batch tokens

            // Create aggressive but safe rate limiter
            _rateLimiter = new TokenBucketRateLimiter(new TokenBucketRateLimiterOptions()
            {
                TokenLimit = maxProducerRequestsPerSec,                        // Full rate capacity
                QueueLimit = Math.Max(maxProducerRequestsPerSec, 100),          // Buffer for 1 sec or 100
                ReplenishmentPeriod = replenishmentTime,
                TokensPerPeriod = tokensPerTick,
                AutoReplenishment = true,
                QueueProcessingOrder = QueueProcessingOrder.OldestFirst
            });
            _pipeline = new ResiliencePipelineBuilder<SendMessageBatchResponse>()
                .AddRetry(new RetryStrategyOptions<SendMessageBatchResponse>
                {
                    MaxRetryAttempts = 10,
                    BackoffType = DelayBackoffType.Exponential,
                    UseJitter = true,
                    Delay = TimeSpan.FromSeconds(2),
                    ShouldHandle = new PredicateBuilder<SendMessageBatchResponse>().Handle<RequestThrottledException>()
                                                                                    .Handle<KmsThrottledException>()
                                                                                    .Handle<AmazonSQSException>(ex => ex.StatusCode >= HttpStatusCode.InternalServerError || ex.StatusCode == HttpStatusCode.TooManyRequests)
                                                                                    .HandleResult(r => r.HttpStatusCode == HttpStatusCode.TooManyRequests ||
                                                                                                       r.HttpStatusCode == HttpStatusCode.ServiceUnavailable ||
                                                                                                       r.HttpStatusCode == HttpStatusCode.InternalServerError)
                })
                .AddRateLimiter(_rateLimiter)
                .Build();
        }

        public override void Dispose()
        {
            // The base dispose sends what the cache still holds through the limiter, so the
            // limiter is disposed after it.
            base.Dispose();
            _rateLimiter?.Dispose();
        }

        public void QueueMessage<T>(T dataObject, IDictionary<string, object> headers, params string[] groupKeys)
        {
            var message = new QueueMessage()
            {
                DataObject = dataObject,
                MessageType = dataObject.GetType(),
                Headers = headers,
                GroupKeys = groupKeys,
            };

            Cache(message);
        }

        public override async Task BulkLoadAsync(IEnumerable<QueueMessage> queueMessages)
        {
            try
            {
                var enumMessages = ConvertQueueMessagesToBatchRequestEntries(queueMessages);
                var allSent = true;

                // The batch size must stay within the queue's per-request limit of ten entries; a
                // value below one makes Batch throw. Every batch is tried, and a load that left
                // messages unsent then fails, so its caller does not take them as sent.
                foreach (var requestEntries in enumMessages.Batch(_maxProducerBatchSize))
                {
                    allSent &= await TrySendBatchAsync(requestEntries.ToList());
                }

                if (!allSent)
                    throw new AmazonSQSException($"Some queueMessages were not sent. Queue={_queueUrl}");
            }
            catch (Exception ex)
            {
                await _logger.LogAsync(RSLogLevel.Error, $"Failed to load queueMessages. Exception={ex}");
                throw;
            }
        }

        private async Task<bool> TrySendBatchAsync(List<SendMessageBatchRequestEntry> batch)
        {
            if (batch.Count == 0)
                return true;

            try
            {
                SendMessageBatchRequest request = new(_queueUrl, batch);
                var response = await _pipeline.ExecuteAsync(async token => await _SQSClient.SendMessageBatchAsync(request, token));

                // A batch call can succeed overall while single entries fail; those entries are
                // logged by count and first reason and the batch counts as not sent; they are not
                // resent.
                if (response.Failed != null && response.Failed.Count > 0)
                {
                    var firstError = response.Failed.First();

                    await _logger.LogAsync(
                        RSLogLevel.Error,
                        $"SQS Batch Partial Failure. " +
                        $"Queue={_queueUrl}, " +
                        $"FailedCount={response.Failed.Count}, " +
                        $"FirstReason={firstError.Message}, " +
                        $"SenderFault={firstError.SenderFault}"
                    );
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Errors that are not retried, or still fail after the retries, end here
                await _logger.LogAsync(
                    RSLogLevel.Error,
                    $"Failed to send SQS batch after retries. " +
                    $"Queue={_queueUrl}, Exception={ex}"
                );
                return false;
            }
        }

        private IEnumerable<SendMessageBatchRequestEntry> ConvertQueueMessagesToBatchRequestEntries(IEnumerable<QueueMessage> queueMessages)
        {
            foreach (var qm in queueMessages)
            {
                var messageJSON = JsonConvert.SerializeObject(qm);
                var deduplicationId = qm.DeduplicationId;

                var requestEntry = new SendMessageBatchRequestEntry
                {
                    Id = deduplicationId,
                    MessageBody = messageJSON,
                };

                if (_requestVisitor != null)
                {
                    var groupKey = qm.GroupId;
                    // The visitor receives the group id first and the deduplication id second, the
                    // order the FIFO visitor reads them in.
                    _requestVisitor.Visit(requestEntry, groupKey, deduplicationId);
                }

                yield return requestEntry;
            }
        }

    }
}
