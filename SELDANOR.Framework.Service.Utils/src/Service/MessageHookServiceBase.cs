using Amazon.Lambda.Core;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Messaging.Interface;
using SELDANOR.Framework.Messaging.Types;
using SELDANOR.Framework.Service.Interface;
using SELDANOR.Framework.Service.Utils.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace SELDANOR.Framework.Service.Utils.Service
{
    /// <summary>
    ///   Base class for microservices that are lambda functions hooking to SQS events
    /// </summary>
    public abstract class MessageHookServiceBase : IDependencyRegistrationFactory<IMessageHandler>
    {
        /// <summary>
        /// The message handler is built once per instance through Create and is reused for every
        /// invocation.
        /// </summary>
        protected IUnityContainer _container;
        protected IMessageHandler _messageHandler;
        protected Microsoft.Extensions.Configuration.IConfiguration _configuration;
        protected readonly IRSLogger _logger;
        private readonly string _serviceTypeName;

        /// <summary>
        ///  Invoked once when the lambda started
        /// </summary>
        public MessageHookServiceBase(IUnityContainer container, IRSLogger logger, string serviceTypeName)
        {
            _logger = logger;
            _logger.Log(RSLogLevel.Debug, $"Start Initializing service. Service={serviceTypeName}");
            _serviceTypeName = serviceTypeName;
            _configuration = LazyConfig.Configuration;

            _container = container;
            if (_messageHandler != null)
                return;
            IDependencyRegistration<IMessageHandler> reg = Create(_container, serviceTypeName);
            _messageHandler = reg.Register();
            _logger.Log(RSLogLevel.Debug, $"Finished Initializing service. Service={serviceTypeName}");
        }

        public abstract IDependencyRegistration<IMessageHandler> Create(IUnityContainer container, string serviceTypeName);

        /// <summary>
        ///  Invoked for each call to the lambda
        /// </summary>
        /// <param name="message">The queue message to handle</param>
        /// <param name="ctx">lambda context</param>
        protected async Task RunAsync(QueueMessage message, ILambdaContext ctx)
        {
            try
            {
                // The token cancels when the Lambda time budget runs out. With 30 seconds
                // remaining, it fires after 30 seconds.
                using (CancellationTokenSource cts = new CancellationTokenSource(ctx.RemainingTime))
                    await _messageHandler.RunAsync(message, cts.Token, ctx);
            }
            catch (Exception ex)
            {
                await _logger.LogAsync(RSLogLevel.Error, $"Failed to run service. Service={_serviceTypeName}, Exception={ex}");
                // The failure reaches the Lambda host, so the message stays in the queue to be retried.
                throw;
            }
            finally
            {
                // flush any remaining logs
                await _logger.FlushAsync();
            }
        }
    }
}
