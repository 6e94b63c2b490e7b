using Amazon.SQS;
using Amazon.SQS.Model;
using MongoDB.Bson;
using Newtonsoft.Json;
using Polly;
using Polly.Retry;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Messaging.Interface;
using SELDANOR.Framework.Messaging.Types;
using System.Collections.Concurrent;
using System.Net;
using System.Threading.Channels;
using System.Threading.RateLimiting;

namespace SELDANOR.Framework.Messaging.Utils
{
    public class MessageListener : IMessageListener<ReceiveMessageResponse>, IDisposable
    {
        private readonly IRSLogger _logger;
        private readonly string _queueUrl;
        private readonly IAmazonSQS _SQSClient;
        private readonly IMessageConsumer<QueueMessage> _messageConsumer;
        private readonly CancellationTokenSource _listeningLoopCts;
        private readonly int _maxConsumerBatchSize; 
        private readonly int _waitTimeInSeconds;    
        private readonly int _visibilityTimeoutSeconds;
        private readonly TokenBucketRateLimiter _rateLimiter;

        private readonly ResiliencePipeline<ReceiveMessageResponse> _receivePipeline;
        private readonly ResiliencePipeline<DeleteMessageBatchResponse> _deletePipeline;

        // small delay so we can gather couple more messages to delete and batch the delete request
        private readonly TimeSpan _deleteLinger = TimeSpan.FromSeconds(1);

        public MessageListener(
            IRSLogger logger,
            IAmazonSQS SQSClient,
            string queueUrl,
            IMessageConsumer<QueueMessage> messageConsumer,
            int maxConsumerBatchSize,
            int maxConsumerRequestsPerSec,
            int visibilityTimeoutSeconds,
            int waitTimeSeconds)
        {
            _listeningLoopCts = new CancellationTokenSource();
            _logger = logger;
            _SQSClient = SQSClient;          
            _queueUrl = queueUrl;
            _messageConsumer = messageConsumer;
            // SQS accepts at most 10 messages per receive, so larger values are capped here. The
            // delete buffer also uses this size.
            _maxConsumerBatchSize = Math.Min(maxConsumerBatchSize, 10);
            _visibilityTimeoutSeconds = visibilityTimeoutSeconds;
            // SQS long polling allows at most 20 seconds of wait.
            _waitTimeInSeconds = Math.Min(waitTimeSeconds, 20);

            bool maxConsumerRequestsAtLeastTen = maxConsumerRequestsPerSec >= 10;
            // With 10 or more requests per second the bucket refills with a tenth of the rate,
            // using integer division, as often as the whole rate needs. For example, 25 gives 2
            // tokens every 80 ms. Below 10 it refills one token per interval, so 4 gives 1 token
            // every 250 ms.
            TimeSpan rateLimiterReplenishTimes = (maxConsumerRequestsAtLeastTen) ? TimeSpan.FromMilliseconds(1000d * (maxConsumerRequestsPerSec / 10) / maxConsumerRequestsPerSec) : TimeSpan.FromMilliseconds(1000d / maxConsumerRequestsPerSec);
            int rateLimiterTokensPerPeriod = (maxConsumerRequestsAtLeastTen) ? maxConsumerRequestsPerSec / 10 : 1;

            _rateLimiter = new TokenBucketRateLimiter(new TokenBucketRateLimiterOptions
            {
                // tokens in the bucket at any given time, this is the max burst
                TokenLimit = maxConsumerRequestsPerSec,
                // max amount of queued permits this limiter allows
                QueueLimit = Math.Max(maxConsumerRequestsPerSec, 100), 
                ReplenishmentPeriod = rateLimiterReplenishTimes,
                TokensPerPeriod = rateLimiterTokensPerPeriod,
                AutoReplenishment = true,
                QueueProcessingOrder = QueueProcessingOrder.OldestFirst
            });

            // Receives retry up to 10 times with jittered exponential backoff from a 2 s base.
            // They retry on throttling, KMS throttling and 5xx, whether these arrive as an
            // exception or as a response status.
            _receivePipeline = new ResiliencePipelineBuilder<ReceiveMessageResponse>()
                .AddRetry(new RetryStrategyOptions<ReceiveMessageResponse>
                {
                    MaxRetryAttempts = 10,
                    BackoffType = DelayBackoffType.Exponential,
                    UseJitter = true, Delay = TimeSpan.FromSeconds(2),
                    ShouldHandle = new PredicateBuilder<ReceiveMessageResponse>()
                        .Handle<RequestThrottledException>()
                        .Handle<KmsThrottledException>() // kms my be throttled, so we should retry if message is encrypted
                        .Handle<AmazonSQSException>(ex => ex.StatusCode >= HttpStatusCode.InternalServerError || ex.StatusCode == HttpStatusCode.TooManyRequests)
                        .HandleResult(r => r.HttpStatusCode == HttpStatusCode.TooManyRequests || r.HttpStatusCode >= HttpStatusCode.InternalServerError)
                })
                .AddRateLimiter(_rateLimiter)
                .Build();

            // Deletes retry up to 3 times from a 500 ms base, only on 5xx or 429 exceptions. There
            // is no rate limiter, so delete calls are not throttled by the bucket.
            _deletePipeline = new ResiliencePipelineBuilder<DeleteMessageBatchResponse>()
            .AddRetry(new RetryStrategyOptions<DeleteMessageBatchResponse>
            {
                MaxRetryAttempts = 3,
                BackoffType = DelayBackoffType.Exponential,
                UseJitter = true,
                Delay = TimeSpan.FromMilliseconds(500),
                ShouldHandle = new PredicateBuilder<DeleteMessageBatchResponse>()
                    .Handle<AmazonSQSException>(ex => ex.StatusCode >= HttpStatusCode.InternalServerError
                    || ex.StatusCode == HttpStatusCode.TooManyRequests)
            })
            .Build();
        }

        public async Task ListenAsync()
        {
            await _logger.LogAsync(RSLogLevel.Info, "Start listening to requests");  

            // queue is for few single producers (background receiver, best effort send on timeout) and deleter loop
            var workChannel = Channel.CreateUnbounded<(Message Message, QueueMessage Payload)> (new UnboundedChannelOptions
            {
                SingleWriter = false,
                SingleReader = true
            });

            var deleteChannel = Channel.CreateUnbounded<string>(new UnboundedChannelOptions
            {
                SingleWriter = false,
                SingleReader = true
            });

            var cancellationToken = _listeningLoopCts.Token;

            // Only the receive loop watches the listening token; the process and delete loops end
            // when their channels are completed, so what was received is still run and deleted.
            var processorTask = ProcessLoopAsync(workChannel.Reader, deleteChannel.Writer, CancellationToken.None);
            var deleteTask = DeleteLoopAsync(deleteChannel.Reader, CancellationToken.None);

            // read from SQS and write into processing channel
            await ReceiveLoopAsync(workChannel.Writer, cancellationToken);

            // stop writers so readers can finish and delete what is left
            workChannel.Writer.Complete();
            await processorTask;  

            deleteChannel.Writer.Complete();
            await deleteTask; 

            // This runs with CancellationToken.None because the listening token is already
            // cancelled by the time the loops end.
            await GracefulShutdownAsync(ct: CancellationToken.None);
            await _logger.LogAsync(RSLogLevel.Info, "Ended message listener");
        }

        private async Task ReceiveLoopAsync(ChannelWriter<(Message Message, QueueMessage Payload)> processWriter, CancellationToken ct)
        {
            try
            {
                await foreach (var item in ReceiveMessagesAsync(ct))
                {
                    await processWriter.WriteAsync(item, ct);
                }
            }
            catch (OperationCanceledException) 
            { 
            }
            catch (Exception ex)
            {
                await _logger.LogAsync(RSLogLevel.Error, $"Receive loop failed: {ex}");
            }
        }

        // SQS batches and passes them to us through an IAsyncEnumerator that we run and read from
        private async IAsyncEnumerable<(Message Message, QueueMessage Payload)> ReceiveMessagesAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                var request = new ReceiveMessageRequest(_queueUrl)
                {
                    MessageSystemAttributeNames = new List<string> { "All" },
                    MaxNumberOfMessages = _maxConsumerBatchSize,
                    VisibilityTimeout = _visibilityTimeoutSeconds,
                    WaitTimeSeconds = _waitTimeInSeconds,
                };

                (Message, QueueMessage) result = default;

                ReceiveMessageResponse response = await _receivePipeline.ExecuteAsync(async token => await _SQSClient.ReceiveMessageAsync(request, token), ct);

                // An empty long poll or a non-OK status just starts the next poll. The loop ends
                // only when cancellation is observed.
                if (response?.Messages == null || response?.Messages.Count == 0 || response.HttpStatusCode != HttpStatusCode.OK)
                    continue; 

                foreach (var message in response.Messages)
                {
                    // The body is deserialized before being handed on. A malformed body, or one
                    // naming a type this program lacks, is logged and skipped; it is not deleted,
                    // so it goes back to the queue and its redrive policy.
                    try
                    {
                        result = (message,
                            JsonConvert.DeserializeObject<QueueMessage>(message.Body));
                    }
                    catch (JsonException ex)
                    {
                        await _logger.LogAsync(RSLogLevel.Error, $"Skipped unreadable SQS message MessageId={message.MessageId}. Exception={ex}");
                        continue;
                    }
                    yield return result; 
                }
            }
        }

        // processed messages are handed to the delete loop, which batches the delete requests to perform less HTTP calls
        // the delete loop stops only when its channel is completed and all gathered messages were deleted
        private async Task ProcessLoopAsync(
            ChannelReader<(Message Message, QueueMessage Payload)> processReader,
            ChannelWriter<string> deleteWriter,
            CancellationToken ct)
        {
            try
            {
                await foreach (var msg in processReader.ReadAllAsync(ct))
                {
                    var message = msg.Message;
                    var queueMessage = msg.Payload;

                    try
                    {
                        // we run the message depending on the user business logic
                        await _messageConsumer.RunAsync(queueMessage, ct);
                    }
                    catch (Exception ex)
                    {
                        await _logger.LogAsync(RSLogLevel.Error, $"Failed to consume SQS message for GroupId={queueMessage.GroupId}. Exception={ex}");
                    }
                    finally
                    {
                        if (message?.ReceiptHandle != null)
                        {
                            try
                            {
                                await deleteWriter.WriteAsync(message.ReceiptHandle, ct);
                            }
                            catch (OperationCanceledException)
                            {
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException) 
            { 
            }
            catch (Exception ex)
            {
                await _logger.LogAsync(RSLogLevel.Error, $"Message processing loop failed: {ex}");
            }
        }

        private async Task DeleteLoopAsync(ChannelReader<string> reader, CancellationToken ct)
        {
            var buffer = new List<string>(_maxConsumerBatchSize);
            Task lingerTask = null;                
            CancellationTokenSource lingerCts = null;
            // One wait that never completes stands in whenever no linger is pending.
            var noLingerTask = Task.Delay(Timeout.Infinite, ct);

            try
            {
                while (true)
                {
                    // A linger timer starts only when the buffer holds a partial batch and no
                    // timer is already pending. The first handle of a batch therefore fixes the 1
                    // s deadline.
                    SetLingeringDelete(buffer, ref lingerTask, ref lingerCts, ct);

                    // watiing for either new receipt handle or flush buffer after time
                    var readTask = reader.WaitToReadAsync(ct).AsTask();
                    // With no pending linger only a new read can win.
                    var waitTask = lingerTask ?? noLingerTask;

                    var winner = await Task.WhenAny(readTask, waitTask);

                    if (winner == readTask)
                    {
                        // A false result means the channel is completed and drained. Breaking here
                        // leaves the final flush to the finally block.
                        if (!await readTask)
                            break; // Completed and empty

                        while (reader.TryRead(out var rh))
                        {
                            if (!string.IsNullOrEmpty(rh)) buffer.Add(rh);

                            // flush if we have a full batch
                            if (buffer.Count >= _maxConsumerBatchSize)
                            {
                                await FlushDeleteBatchAsync(buffer, ct);
                                ResetLingeringDelete(ref lingerTask, ref lingerCts);
                            }
                        }
                        // loop back to start and recreate read task(it was consumed as winner) and if buffer still holds data, we recreate lingerTask for it
                        continue;
                    }

                    // --- LINGER EXPIRED ---
                    try { await waitTask; } catch (OperationCanceledException) { /* reset */ }

                    ResetLingeringDelete(ref lingerTask, ref lingerCts);

                    if (buffer.Count > 0)
                        await FlushDeleteBatchAsync(buffer, ct);
                }
            }
            catch (OperationCanceledException) 
            {
            }
            finally
            {
                ResetLingeringDelete(ref lingerTask, ref lingerCts);

                // Whatever is still buffered on exit, including after cancellation, is flushed
                // with CancellationToken.None so that already handled messages are still deleted.
                if (buffer.Count > 0)
                {
                    try 
                    { 
                        await FlushDeleteBatchAsync(buffer, CancellationToken.None); 
                    }
                    catch (Exception ex) 
                    { 
                        await _logger.LogAsync(RSLogLevel.Error, $"Final delete flush failed: {ex}"); 
                    }
                }
            }            
        }

        private async Task FlushDeleteBatchAsync(List<string> buffer, CancellationToken ct)
        {
            if (buffer.Count == 0) return;

            // SQS takes at most 10 entries per batch delete. The rest stay in the buffer for the
            // next flush.
            int take = Math.Min(10, buffer.Count);
            var toSend = buffer.GetRange(0, take).ToArray();
            buffer.RemoveRange(0, take);
            var entries = toSend.Select((rh, i) => new DeleteMessageBatchRequestEntry
            {
                // short unique id per entry, suffixed with its index
                Id = Guid.NewGuid().ToString("N").Substring(0, 8) + "-" + i.ToString(),
                ReceiptHandle = rh
            }).ToList();

            var request = new DeleteMessageBatchRequest
            {
                QueueUrl = _queueUrl,
                Entries = entries
            };

            try
            {
                var res = await _deletePipeline.ExecuteAsync(async token => await _SQSClient.DeleteMessageBatchAsync(request, token), ct);

                if (res.Failed is { Count: > 0 })
                {
                    foreach (var f in res.Failed)
                    {
                        await _logger.LogAsync(RSLogLevel.Warning, $"Delete failed Id={f.Id}, Code={f.Code}, SenderFault={f.SenderFault}, Msg={f.Message}");
                    }

                    // we can retry any delete that will not cause duplicate (not SenderFault)
                    var retryEntries = res.Failed
                        .Where(f => !f.SenderFault.GetValueOrDefault())
                        .Select(f => entries.First(e => e.Id == f.Id))
                        .ToList();

                    if (retryEntries.Count > 0)
                    {
                        var retryRequest = new DeleteMessageBatchRequest
                        {
                            QueueUrl = _queueUrl,
                            Entries = retryEntries
                        };

                        await _SQSClient.DeleteMessageBatchAsync(retryRequest, ct);
                    }
                }
            }
            catch (Exception ex)
            {
                await _logger.LogAsync(RSLogLevel.Error, $"DeleteMessageBatch catastrophic failure: {ex}");
                // On an exception the handles go back to the front of the buffer so the next flush
                // tries them first. The short delay keeps a failing call from repeating in a tight
                // loop.
                buffer.InsertRange(0, toSend);
                await Task.Delay(250, ct);
            }
        }

        private async Task GracefulShutdownAsync(CancellationToken ct)
        {
            DateTime finishTime = DateTime.UtcNow;
            var gracefulShutdownDto = new GracefulShutdownEventDto
            {
                _Id = ObjectId.GenerateNewId().ToString(),
                OccurAt = finishTime
            };

            var stringifyGracefulShutdown = JsonConvert.SerializeObject(gracefulShutdownDto);
            var message = new QueueMessage
            {
                MessageType = gracefulShutdownDto.GetType(),
                DataObject = stringifyGracefulShutdown,
            };

            await _logger.LogAsync(RSLogLevel.Debug, $"Sending graceful shutdown event. Time={finishTime}");
            // The shutdown event reaches the consumer through the same RunAsync as queue messages.
            // It is built locally and never comes from SQS.
            await _messageConsumer.RunAsync(message, CancellationToken.None);
        }

        public async Task StopAsync()
        {
            await _logger.LogAsync(RSLogLevel.Info, "Stop listening to requests");
            // Cancelling ends the receive loop. ListenAsync then drains the remaining work and
            // deletes before returning.
            _listeningLoopCts.Cancel();
        }

        public void Dispose()
        {
            _listeningLoopCts?.Dispose();
            _rateLimiter?.Dispose();
        }

        // schedules a small delay to batch deletes that arrive shortly after
        private void SetLingeringDelete(List<string> buffer, ref Task lingerTask, ref CancellationTokenSource lingerCts, CancellationToken ct)
        {
            if (lingerTask == null && buffer.Count > 0 && buffer.Count < _maxConsumerBatchSize)
            {
                lingerCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                lingerCts.CancelAfter(_deleteLinger);
                lingerTask = Task.Delay(Timeout.Infinite, lingerCts.Token);
            }
        }
        private static void ResetLingeringDelete(ref Task lingerTask, ref CancellationTokenSource lingerCts)
        {
            // Cancelling ends any pending linger delay before its source is disposed and both
            // references are cleared, which lets SetLingeringDelete start a fresh timer.
            try 
            { 
                lingerCts?.Cancel(); 
            } 
            catch 
            { 
            }
            lingerCts?.Dispose();
            lingerCts = null;
            lingerTask = null;
        }
    }
}
