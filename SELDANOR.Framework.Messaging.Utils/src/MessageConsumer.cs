/*
 * Consumes queue messages and drops one whose DeduplicationId matches the last message recorded
 * for the same GroupId and MessageType. Otherwise it deserializes the JSON payload to MessageType
 * and calls the function the resolver returns for that type. RunAsync records the message only
 * after that call completes, so a message that throws is never recorded and a redelivery runs
 * again. Every exception is logged and swallowed.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Messaging.Interface;
using SELDANOR.Framework.Messaging.Types;
using Newtonsoft.Json;
using System.Collections.Concurrent;

namespace SELDANOR.Framework.Messaging.Utils
{
    public class MessageConsumer : IMessageConsumer<QueueMessage>
    {
        private readonly IRSLogger _logger;
        private readonly IMessageResolver _messageResolver;
        /// <summary>
        /// Holds only the latest recorded message per group and type, so deduplication looks back
        /// one message: with last id "1", another "1" is dropped, "2" runs and replaces it, and a
        /// later "1" runs again.
        /// </summary>
        private readonly ConcurrentDictionary<(string GroupId, Type MessageType), QueueMessage> _groupToLastMap;

        public MessageConsumer(IRSLogger logger, IMessageResolver messageResolver)
        {
            _groupToLastMap = new ConcurrentDictionary<(string GroupId, Type MessageType), QueueMessage>();

            _logger = logger;
            _messageResolver = messageResolver;
        }

        public async Task RunAsync(QueueMessage message, CancellationToken cancellationToken)
        {
            try
            {
                // Log duplicated messages and discard
                if (_groupToLastMap.TryGetValue((message.GroupId, message.MessageType), out var previousMessage) && previousMessage.DeduplicationId == message.DeduplicationId)
                {

                    await _logger.LogAsync(RSLogLevel.Warning, $"Duplicated message consumed and ignored. Message={message.DataObject}", false);
                    return;
                }

                // Run business
                await RunBusinessLogic(message, cancellationToken);

                // Update group dedup info
                _groupToLastMap[(message.GroupId, message.MessageType)] = message;
            }
            catch (Exception ex)
            {
                // Errors end here, including deserialization failures, and are not rethrown, so
                // the caller cannot tell that the message failed.
                await _logger.LogAsync(RSLogLevel.Error, $"Failed to consume message, Exception={ex}", false);
            }
        }

        private async Task RunBusinessLogic(QueueMessage queueMessage, CancellationToken cancellationToken)
        {
            var dataObject = GetDataObject(queueMessage); 
            var headers = queueMessage.Headers;
            var businessLogicFunc = _messageResolver.GetBusinessLogicFunc(queueMessage.MessageType);
            if (businessLogicFunc is null)
            {
                await _logger.LogAsync(RSLogLevel.Error, $"There are no handlers for message type. MessageType={queueMessage.MessageType}", false);
                // Returns without throwing, so RunAsync still records this message for
                // deduplication.
                return;
            }

            await businessLogicFunc(dataObject, cancellationToken, new object[] { headers });
        }

        private object GetDataObject(QueueMessage queueMessage)
        {
            return JsonConvert.DeserializeObject(queueMessage.DataObject.ToString(), queueMessage.MessageType);
        }
    }
}
