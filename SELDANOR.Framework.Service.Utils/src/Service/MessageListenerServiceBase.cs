/*
 * Hosts one message loop per process. The first constructor builds configuration and registers the
 * loop through the subclass's Create, and later instances reuse that loop. StartAsync registers
 * StopAsync as a graceful-shutdown handler and then awaits the loop, logging "Stopped" once it
 * returns. StartAsync and StopAsync both log failures instead of throwing, and both flush the
 * logger on the way out.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.EventHandling.Interface;
using SELDANOR.Framework.Messaging.Interface;
using SELDANOR.Framework.Messaging.Types;
using SELDANOR.Framework.Service.Interface;
using SELDANOR.Framework.Service.Utils.Utils;
using Microsoft.Extensions.Configuration;
using Unity;
using System.Reflection;

namespace SELDANOR.Framework.Service.Utils.Service
{
    public abstract class MessageListenerServiceBase : IMessageListenerService, IDependencyRegistrationFactory<IMessageLoop>
    {
        /// <summary>
        /// Static and declared in a non-generic class, so every subclass and instance in the
        /// process shares this single loop.
        /// </summary>
        private static IMessageLoop _messageLoop;

        protected IConfiguration _configuration;
        protected readonly IRSLogger  _logger;
        private readonly string _serviceTypeName;

        public MessageListenerServiceBase(IUnityContainer container, IRSLogger logger, string serviceTypeName)
        {
            _logger = logger;
            _logger.Log(RSLogLevel.Debug, $"Start Initializing service. Service={serviceTypeName}");

            _serviceTypeName = serviceTypeName;
            // Later instances return here before _configuration is assigned, so their
            // _configuration stays null.
            if (_messageLoop is not null)
                return;


            // appsettings.json is required and is read from the executing assembly's directory;
            // environment variables are added last, so they override values from the file.
            this._configuration = new ConfigurationBuilder()
                                    .SetBasePath(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location))
                                    .AddJsonFile("appsettings.json", optional: false)
                                    .AddEnvironmentVariables()
                                    .Build();

            // Create is a virtual call made from the base constructor, so a subclass override runs
            // before that subclass's own constructor body.
            _messageLoop = Create(container, serviceTypeName).Register();

            _logger.Log(RSLogLevel.Debug, $"Finished Initializing service. Service={serviceTypeName}");
        }
        public async Task StartAsync()
        {
            try
            {

                await _logger.LogAsync(RSLogLevel.Info, $"Message listener service started");

                // The handler is registered before the loop is awaited, so a shutdown signal can
                // reach StopAsync while StartAsync is still waiting on the loop.
                await Utils.GracefulShutdownService.RegisterHandlerAsync(StopAsync);
                await _messageLoop.StartAsync();

                await _logger.LogAsync(RSLogLevel.Info, $"Message listener service Stopped");
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the awaiting caller gets a
                // completed task either way.
                await _logger.LogAsync(RSLogLevel.Error, $"Failed to start message listener. Service={_serviceTypeName}, Exception={ex}");
            }
            finally
            {
                await _logger.FlushAsync();
            }
        }

        public abstract IDependencyRegistration<IMessageLoop> Create(IUnityContainer container, string serviceTypeName);

        public async Task StopAsync()
        {
            try
            {
                await _logger.LogAsync(RSLogLevel.Info, "Stopping message listener service");
                await _messageLoop.StopAsync();
            }
            catch (Exception ex)
            {
                await _logger.LogAsync(RSLogLevel.Error, $"Failed to stop message listener. Exception={ex}");
            }
            finally
            {
                await _logger.FlushAsync();
            }
        }
    }
}
