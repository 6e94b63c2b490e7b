/*
 * Runs two service bases in process. EventServiceBase gets its handler from the registration
 * returned by Create, returns the handler's result or null when it throws, and loads appsettings.
 * MessageHookServiceBase builds a MessageHandler through its registration and runs queue messages
 * the way a Lambda call would: headers reach the business logic and failures reach the caller.
 */
using Amazon.Lambda.Core;
using Microsoft.Extensions.Configuration;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.EventHandling.Interface;
using SELDANOR.Framework.Messaging.Interface;
using SELDANOR.Framework.Messaging.Types;
using SELDANOR.Framework.Messaging.Utils;
using SELDANOR.Framework.Service.Interface;
using SELDANOR.Framework.Service.Utils.DI;
using SELDANOR.Framework.Service.Utils.Service;
using Unity;

namespace SELDANOR.Framework.Service.Utils.Tests;

public class EventServiceTests
{
    /// <summary>
    /// The base calls Create with its container and the name "upper"; Register on the result
    /// supplies the handler.
    /// </summary>
    private sealed class UpperService(IUnityContainer container)
        : EventServiceBase<string, string>(container, container.GetLogger(10, 100, "log4net.config", 100), "upper")
    {
        /// <summary>
        /// Exposes the protected configuration so the test can check what was loaded.
        /// </summary>
        public IConfiguration? Configuration => _configuration;

        public override IDependencyRegistration<IEventHandler<string, string>> Create(IUnityContainer container, string serviceTypeName) =>
            new Registration(serviceTypeName, _logger, container, null!);
    }

    private sealed class Registration(string name, IRSLogger logger, IUnityContainer container, IConfiguration config)
        : DependencyRegistrationBase<IEventHandler<string, string>>(name, logger, container, config)
    {
        public override IEventHandler<string, string> Register() => new UpperHandler();
    }

    private sealed class UpperHandler : IEventHandler<string, string>
    {
        public Task<string> RunAsync(string evt, CancellationToken cancellationToken) =>
            evt == "fail" ? throw new InvalidOperationException(evt) : Task.FromResult(evt.ToUpperInvariant());
    }

    [Fact]
    public async Task RunsTheHandlerReturnsNullOnFailureAndReadsAppSettings()
    {
        var service = new UpperService(new UnityContainer());

        Assert.Equal("ABC", await service.RunAsync("abc"));
        // The exception is caught in the service and null is returned.
        Assert.Null(await service.RunAsync("fail"));
        // The value comes from the appsettings file in the test output; ListenerHost expects the
        // same value from its embedded configuration.
        Assert.Equal("from-appsettings", service.Configuration!["Service:Name"]);
    }
}

public class MessageHookServiceTests
{
    public record Order(string Id);

    public class OrderLogic : IBusinessLogic<Order>
    {
        public readonly List<(string, object)> Calls = new();
        public Task RunAsync(Order message, CancellationToken cancellationToken, params object[] args)
        {
            if (message.Id == "fail") throw new InvalidOperationException(message.Id);
            Calls.Add((message.Id, args[0]));
            return Task.CompletedTask;
        }
        public Task CloseAsync() => Task.CompletedTask;
    }

    private sealed class LambdaContext : ILambdaContext
    {
        /// <summary>
        /// A fixed 10 s remaining time for the handler.
        /// </summary>
        public TimeSpan RemainingTime => TimeSpan.FromSeconds(10);
    }

    private sealed class OrderHook(IUnityContainer container) : MessageHookServiceBase(container, container.GetLogger(10, 100, "log4net.config", 100), "orders")
    {
        public Task HandleAsync(QueueMessage message) => RunAsync(message, new LambdaContext());

        public override IDependencyRegistration<IMessageHandler> Create(IUnityContainer container, string serviceTypeName) =>
            new Registration(serviceTypeName, _logger, container, _configuration);
    }

    private sealed class Registration(string name, IRSLogger logger, IUnityContainer container, IConfiguration config)
        : DependencyRegistrationBase<IMessageHandler>(name, logger, container, config)
    {
        /// <summary>
        /// Registers the logic, then a resolver over it, then the handler under this service's
        /// registration name, and returns the resolved handler.
        /// </summary>
        public override IMessageHandler Register()
        {
            _container.RegisterBusinessLogic<OrderLogic>("order");
            _container.RegisterMessageResolver("resolver", _logger, ["order"]);
            _container.RegisterMessageHandler<MessageHandler>(_registrationName, _logger, _container.Resolve<IMessageResolver>("resolver"));
            return _container.Resolve<IMessageHandler>(_registrationName);
        }
    }

    [Fact]
    public async Task DispatchesAQueueMessageToItsBusinessLogicWithHeaders()
    {
        var container = new UnityContainer();
        var hook = new OrderHook(container);
        var headers = new Dictionary<string, object> { ["trace"] = "t1" };

        // DataObject is a JSON string; the handler turns it into an Order based on MessageType.
        await hook.HandleAsync(new QueueMessage { DataObject = "{\"Id\":\"o1\"}", MessageType = typeof(Order), Headers = headers });

        // The assertion relies on the container returning the same OrderLogic instance that
        // handled the message.
        Assert.Equal([("o1", (object)headers)], ((OrderLogic)container.Resolve<IBusinessLogic>("order")).Calls);
    }

    [Fact]
    public async Task AMessageWhoseLogicFailsFailsTheHook()
    {
        var hook = new OrderHook(new UnityContainer());

        // Unlike EventServiceBase, the hook passes the logic's exception to its caller.
        await Assert.ThrowsAsync<InvalidOperationException>(() => hook.HandleAsync(new QueueMessage { DataObject = "{\"Id\":\"fail\"}", MessageType = typeof(Order) }));
    }
}
