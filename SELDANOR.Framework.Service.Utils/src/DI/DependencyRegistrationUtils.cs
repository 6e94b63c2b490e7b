/*
 * Unity container extension methods that register a service's logger, business logic, data
 * fetchers, SQS messaging pipeline, Cognito client and health check by name. Most components are
 * container-controlled singletons under the caller's name. Later components refer to earlier ones
 * by name through ResolvedParameter: the message loop resolves a listener, which resolves an SQS
 * client and a consumer, and the resolver resolves business logics by their names. Those names
 * must be registered by the time the outer component is first resolved, or resolution fails.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Common.Types;
using Unity.Lifetime;
using Unity.Injection;
using Unity;
using SELDANOR.Framework.Common.Utils;
using System.Collections.Generic;
using System.Linq;
using SELDANOR.Framework.Messaging.Interface;
using Amazon.SQS;
using Amazon;
using SELDANOR.Framework.Messaging.Utils;
using Amazon.SQS.Model;
using SELDANOR.Framework.Messaging.Types;
using Amazon.CognitoIdentityProvider;

namespace SELDANOR.Framework.Service.Utils.DI
{
    public static class DependencyRegistrationUtils
    {
        /// <summary>
        /// Returns one shared logger per distinct settings combination because all four arguments
        /// go into the registration name. For example, 100, 500, log.config and 50 give
        /// loggerRegName_100:500:log.config:50. A second call with the same values skips
        /// registration and resolves the same singleton, while any changed value creates a separate
        /// logger.
        /// </summary>
        public static IRSLogger GetLogger(this IUnityContainer container, int batchSize, int leadTimeMilisecs, string configFile, int ratePerSecondLimit)
        {
            var registrationName = $"loggerRegName_{batchSize}:{leadTimeMilisecs}:{configFile}:{ratePerSecondLimit}";

            if (!container.IsRegistered<IRSLogger>(registrationName))
            {
                container.RegisterType<IRSLogger, RSLog4NetLogger>(registrationName,
                                                                   new ContainerControlledLifetimeManager(),
                                                                   new InjectionConstructor(batchSize, leadTimeMilisecs, configFile, ratePerSecondLimit));
            }

            return container.Resolve<IRSLogger>(registrationName);
        }

        /// <summary>
        /// Registers the logic as a named singleton under IBusinessLogic, so several
        /// implementations can coexist and be picked by name in RegisterMessageResolver. Without an
        /// injectionConstructor an empty member list is passed, and Unity chooses the constructor
        /// and resolves its parameters itself.
        /// </summary>
        public static void RegisterBusinessLogic<TBusinessLogic>(this IUnityContainer container, string registrationName, InjectionConstructor injectionConstructor = null) where TBusinessLogic : IBusinessLogic
        {
            container.RegisterType<IBusinessLogic, TBusinessLogic>(registrationName,
                                                              new ContainerControlledLifetimeManager(),
                                                              injectionConstructor is null ? [] : [injectionConstructor]);
        }

        /// <summary>
        /// Follows the same pattern as RegisterBusinessLogic but is keyed on
        /// IDataFetcher&lt;TRes&gt;, so fetchers for different result types do not collide even
        /// under the same name.
        /// </summary>
        public static void RegisterDataFetcher<TDataFetcher, TRes>(this IUnityContainer container, string registrationName, InjectionConstructor injectionConstructor = null)
                                                    where TDataFetcher : IDataFetcher<TRes>
                                                    where TRes : class
        {           
            container.RegisterType<IDataFetcher<TRes>, TDataFetcher>(registrationName,
                                                                     new ContainerControlledLifetimeManager(),
                                                                     injectionConstructor is null ? [] : [injectionConstructor]);
        }

        public static void RegisterSQSMessageProducer(this IUnityContainer container,
                                                      string registrationName,
                                                      IRSLogger logger,
                                                      string regionName,
                                                      string queueUrl,
                                                      int localBufferSize,
                                                      int maxProducerBatchSize,
                                                      int requestsPerSecLimit,
                                                      int leadTimeMilisecs,
                                                      IMessageRequestVisitor<SendMessageBatchRequestEntry> requestConfigurator)
        {
           // The client name depends only on the region, so producer, consumer and listener
           // registrations for one region share one client registration. Each of them registers it
           // again with the same settings.
           var sqsClientRegName = $"sqsClientRegName_{regionName}";

            // No lifetime manager is given, so the client is not a container singleton.
            // GetBySystemName maps a region name such as eu-west-1 to the SDK endpoint.
            container.RegisterType<IAmazonSQS, AmazonSQSClient>(sqsClientRegName,
                        new InjectionConstructor(new AmazonSQSConfig { MaxConnectionsPerServer = 100, RegionEndpoint = RegionEndpoint.GetBySystemName(regionName) }));

            // The logger, configurator and numeric limits are captured now, while the SQS client
            // is looked up by name only when the producer is first resolved. The argument list
            // must fit a MessageSQSProducer constructor in this order.
            container.RegisterType<IMessageProducer, MessageSQSProducer>(registrationName,
                                                                         new ContainerControlledLifetimeManager(),
                                                                         new InjectionConstructor(logger, new ResolvedParameter<IAmazonSQS>(sqsClientRegName), queueUrl, localBufferSize, maxProducerBatchSize, requestsPerSecLimit, leadTimeMilisecs, requestConfigurator));
        }

        public static void RegisterMessageResolver(this IUnityContainer container,
                                                   string registrationName,
                                                   IRSLogger logger,
                                                   string[] businessLogicsRegName)
        {
            // The names become a ResolvedArrayParameter, so the resolver receives one
            // IBusinessLogic instance per name, in the given order. Each name must be registered
            // when the resolver is resolved.
            container.RegisterType<IMessageResolver, MessageResolver>(registrationName,
                                                                      new ContainerControlledLifetimeManager(),
                                                                      new InjectionConstructor(logger, new ResolvedArrayParameter<IBusinessLogic>(GetBusinessLogics(businessLogicsRegName).ToArray())));
        }

        public static void RegisterMessageHandler<T>(this IUnityContainer container,
                                                     string registrationName,
                                                     IRSLogger logger,
                                                     IMessageResolver messageResolver) where T : IMessageHandler
        {
            // Unlike the resolver registration, the handler receives an already built
            // IMessageResolver instance rather than a registration name.
            container.RegisterType<IMessageHandler, T>(registrationName,
                                                       new ContainerControlledLifetimeManager(),
                                                       new InjectionConstructor(logger, messageResolver));
        }

        public static void RegisterMessageConsumer(this IUnityContainer container,
                                                   string registrationName,
                                                   IRSLogger logger,
                                                   IMessageResolver messageResolver,
                                                   string regionName)
        {
            var sqsClientRegName = $"sqsClientRegName_{regionName}";

            container.RegisterType<IAmazonSQS, AmazonSQSClient>(sqsClientRegName,
                                                                new InjectionConstructor(new AmazonSQSConfig { MaxConnectionsPerServer = 100, RegionEndpoint = RegionEndpoint.GetBySystemName(regionName) }));

            container.RegisterType<IMessageConsumer<QueueMessage>, MessageConsumer>(registrationName,
                                                                                    new ContainerControlledLifetimeManager(),
                                                                                    new InjectionConstructor(logger, messageResolver));
        }

        /// <summary>
        /// Lazily wraps each name in a resolve-by-name placeholder; nothing is resolved here.
        /// RegisterMessageResolver forces the enumeration with ToArray during registration.
        /// </summary>
        private static IEnumerable<ResolvedParameter<IBusinessLogic>> GetBusinessLogics(string[] businessLogicsRegNames)
        {
            foreach (var businessLogic in businessLogicsRegNames)
            {
                yield return new ResolvedParameter<IBusinessLogic>(businessLogic);
            }
        }

        public static void RegisterMessageListener(this IUnityContainer container,
                                                   string registrationName,
                                                   IRSLogger logger,
                                                   string messageConsumerRegName,
                                                   string regionName,
                                                   string queueUrl,
                                                   int maxConsumerBatchSize,
                                                   int maxConsumerRequestsPerSec,
                                                   int visibilityTimeoutSeconds,
                                                   int waitTimeSeconds)
        {
            var sqsClientRegName = $"sqsClientRegName_{regionName}";

            container.RegisterType<IAmazonSQS, AmazonSQSClient>(sqsClientRegName,
                                                                new InjectionConstructor(new AmazonSQSConfig { MaxConnectionsPerServer = 100, RegionEndpoint = RegionEndpoint.GetBySystemName(regionName) }));

            // The consumer is taken by name, so something must be registered under
            // messageConsumerRegName as IMessageConsumer<QueueMessage> before the listener is
            // resolved. The batch size, rate, visibility timeout and wait time pass through
            // unchanged.
            container.RegisterType<IMessageListener<ReceiveMessageResponse>, MessageListener>(registrationName,
                                                                                              new ContainerControlledLifetimeManager(),
                                                                                              new InjectionConstructor(logger, new ResolvedParameter<IAmazonSQS>(sqsClientRegName), queueUrl, new ResolvedParameter<IMessageConsumer<QueueMessage>>(messageConsumerRegName), maxConsumerBatchSize, maxConsumerRequestsPerSec, visibilityTimeoutSeconds, waitTimeSeconds));
        }

        /// <summary>
        /// Links the loop to its listener by name. The health check is an OptionalParameter, so
        /// when nothing is registered under healthCheckServiceRegName the loop gets null instead of
        /// failing to resolve.
        /// </summary>
        public static void RegisterMessageLoop(this IUnityContainer container, string registrationName, IRSLogger logger, string messageListenerRegName, string healthCheckServiceRegName)
        {
            container.RegisterType<IMessageLoop, MessageLoop>(registrationName,
                                                              new ContainerControlledLifetimeManager(),
                                                              new InjectionConstructor(logger, new ResolvedParameter<IMessageListener<ReceiveMessageResponse>>(messageListenerRegName), new OptionalParameter<IHealthCheckService>(healthCheckServiceRegName)));
        }

        /// <summary>
        /// Registers one singleton Cognito client per name, bound to the endpoint of the given
        /// region.
        /// </summary>
        public static void RegisterCognitoProvider(this IUnityContainer container, string registrationName, string regionName)
        {
            container.RegisterType<IAmazonCognitoIdentityProvider, AmazonCognitoIdentityProviderClient>(registrationName,
                                                                                              new ContainerControlledLifetimeManager(),
                                                                                              new InjectionConstructor(RegionEndpoint.GetBySystemName(regionName)));
        }

        /// <summary>
        /// As a singleton, this instance is the one RegisterMessageLoop's optional parameter finds
        /// when the names match.
        /// </summary>
        public static void RegisterHealthCheckService(this IUnityContainer container, string registrationName, IRSLogger logger, string endpoint)
        {
            container.RegisterType<IHealthCheckService, HealthCheckService>(registrationName,
                                                                            new ContainerControlledLifetimeManager(),
                                                                            new InjectionConstructor(logger, endpoint));
        }
    }
}
