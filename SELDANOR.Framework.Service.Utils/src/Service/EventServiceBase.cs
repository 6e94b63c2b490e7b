/*
 * Base class for services that wrap an event handler taking T and producing TReturn. The
 * constructor asks the derived class's Create for a registration against the Unity container and
 * keeps the handler that Register returns. RunAsync then passes each event to that handler.
 * Configuration comes from LazyConfig, not from the caller. RunAsync logs around the call, turns
 * any exception into a logged error and a null result, and flushes the logger on every path.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Service.Interface;
using SELDANOR.Framework.Service.Utils.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;
using SELDANOR.Framework.EventHandling.Interface;
using Microsoft.Extensions.Configuration;
using Unity;

namespace SELDANOR.Framework.Service.Utils.Service
{

    public abstract class EventServiceBase<T, TReturn> : IDependencyRegistrationFactory<IEventHandler<T, TReturn>>
    {
        protected IUnityContainer? _container;
        protected IEventHandler<T, TReturn>? _eventHandler;
        protected IConfiguration? _configuration;
        protected readonly IRSLogger _logger;
        private readonly string _serviceTypeName;
        public abstract IDependencyRegistration<IEventHandler<T, TReturn>> Create(IUnityContainer container, string serviceTypeName);
        public EventServiceBase(IUnityContainer container, IRSLogger logger, string serviceTypeName)
        {
            _logger = logger;
            _logger.Log(RSLogLevel.Debug, $"Start Initializing service. Service={serviceTypeName}");
            _serviceTypeName = serviceTypeName;
            _configuration = LazyConfig.Configuration;

            _container = container;
            if (_eventHandler != null)
                return;
            // Create is abstract and runs inside the base constructor, so a derived override runs
            // before the derived constructor body and cannot rely on fields that body sets.
            IDependencyRegistration<IEventHandler<T, TReturn>> reg = Create(_container, serviceTypeName);
            _eventHandler = reg.Register();
            _logger.Log(RSLogLevel.Debug, $"Finished Initializing service. Service={serviceTypeName}");
        }

        public async Task<object> RunAsync(T evt)
        {
            try
            {
                await _logger.LogAsync(RSLogLevel.Debug, $"Start service invokation. Service={_serviceTypeName}", false);
                CancellationTokenSource cts = new CancellationTokenSource();
                // The result is boxed to object, so callers get one return type whatever TReturn
                // is.
                TReturn ret = await _eventHandler.RunAsync(evt, cts.Token);
                await _logger.LogAsync(RSLogLevel.Debug, $"Finished service invokation. Service={_serviceTypeName}", false);
                return ret;
            }
            catch (Exception ex)
            {
                await _logger.LogAsync(RSLogLevel.Error, $"Failed to run service. Service={_serviceTypeName}, Exception={ex}", false);
                return null;
            }
            finally
            {
                // flush any remaining logs
                await _logger.FlushAsync();
            }
        }
    }

}
