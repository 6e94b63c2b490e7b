/*
 * Base class for services that run a listener, built by the derived class's Create and registered
 * through Unity, with start and stop tied into GracefulShutdownService. The listener is held in a
 * static field, so every instance of any subclass shares the first one created. Later constructors
 * return before calling Create and skip the finishing debug log. StartAsync registers StopAsync as
 * a shutdown handler and then awaits the listener with the stored parameters. Both methods log and
 * swallow failures and flush the logger each time.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Service.Interface;
using SELDANOR.Framework.Service.Utils.Utils;
using SELDANOR.Framework.Listener.Interface;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Unity;

namespace SELDANOR.Framework.Service.Utils.Service
{
    public abstract class ListenerServiceBase : IListenerService, IDependencyRegistrationFactory<IListener>
    {
        private static IListener _listener;
        protected IConfiguration _configuration;
        private readonly string[]? _parameters;
        protected readonly IRSLogger _logger;
        private readonly string _serviceTypeName;

        public abstract IDependencyRegistration<IListener> Create(IUnityContainer container, string serviceTypeName);

        public ListenerServiceBase(IUnityContainer container, IConfiguration configuration, IRSLogger logger, string serviceTypeName, params string[]? parameters)
        {
            _logger = logger;
            _logger.Log(RSLogLevel.Debug, $"Start Initializing service. Service={serviceTypeName}");
            _serviceTypeName = serviceTypeName;
            _parameters = parameters;
            _configuration = configuration;
            if (_listener != null)
                return;

            _listener = Create(container, serviceTypeName).Register();

            _logger.Log(RSLogLevel.Debug, $"Finished Initializing service. Service={serviceTypeName}");
        }

        public async Task StartAsync()
        {
            try
            {
                await _logger.LogAsync(RSLogLevel.Info, $"Web listener service started");
                // Registering before the listener starts means a shutdown signal that arrives
                // while StartAsync is awaiting the listener can still stop it.
                await GracefulShutdownService.RegisterHandlerAsync(StopAsync);
                await _listener.StartAsync(_parameters);
                // Reached only once the awaited listener task completes without throwing.
                await _logger.LogAsync(RSLogLevel.Info, $"Web listener service Stopped");
            }
            catch (Exception ex)
            {
                await _logger.LogAsync(RSLogLevel.Error, $"Failed to start web listener. Service={_serviceTypeName}, Exception={ex}");
            }
            finally
            {
                // flush any remaining logs
                await _logger.FlushAsync();
            }
        }

        public async Task StopAsync()
        {
            try
            {
                await _logger.LogAsync(RSLogLevel.Info, $"Stopping web listener service");
                // Exceptions from the listener are logged and not rethrown, so a caller of
                // StopAsync cannot tell that a stop failed.
                await _listener.StopAsync();
            }
            catch (Exception ex)
            {
                await _logger.LogAsync(RSLogLevel.Error, $"Failed to stop web listener. Service={_serviceTypeName}, Exception={ex}");
            }
            finally
            {
                // flush any remaining logs
                await _logger.FlushAsync();
            }
        }
    }
}
