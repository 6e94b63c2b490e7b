/*
 * Runs the business logic for a queue message, with no deduplication. The JSON payload is
 * deserialized to MessageType and passed to the function the resolver returns for that type, with
 * the headers wrapped in a one-element array. Failures are logged and rethrown, and CloseAsync
 * passes shutdown on to the resolver.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Messaging.Interface;
using SELDANOR.Framework.Messaging.Types;
using Newtonsoft.Json;

namespace SELDANOR.Framework.Messaging.Utils
{
    public class MessageHandler : IMessageHandler   
    {
        private readonly IRSLogger _logger;
        private readonly IMessageResolver _messageResolver;

        public MessageHandler(IRSLogger logger, IMessageResolver messageResolver)
        {
           
            _logger = logger;
            _messageResolver = messageResolver;
        }
        /// <summary>
        /// Any exception is logged and rethrown, so the caller sees that the message failed.
        /// </summary>
        public async Task RunAsync(QueueMessage queueMessage, CancellationToken cancellationToken, params object[] args)
        {
            try
            {
                // Run business
                await RunBusinessLogic(queueMessage, cancellationToken);
            }
            catch (Exception ex)
            {
                await _logger.LogAsync(RSLogLevel.Error, $"Failed to handle message, Exception={ex}", false);
                throw;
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
                // A missing handler is only logged and the call completes normally, so RunAsync
                // does not throw in this case.
                return;
            }

            await businessLogicFunc(dataObject, cancellationToken, new object[] { headers });
        }

        /// <summary>
        /// Virtual so a subclass can change how the payload becomes an object; the default takes
        /// DataObject's string form and parses it as JSON of MessageType.
        /// </summary>
        protected virtual object GetDataObject(QueueMessage queueMessage)
        {
            return JsonConvert.DeserializeObject(queueMessage.DataObject.ToString(), queueMessage.MessageType);
        }

        public async Task CloseAsync()
        {
            await _messageResolver.CloseAsync();
        }
    }
}
