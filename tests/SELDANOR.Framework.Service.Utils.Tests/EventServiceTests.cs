using Microsoft.Extensions.Configuration;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.EventHandling.Interface;
using SELDANOR.Framework.Service.Interface;
using SELDANOR.Framework.Service.Utils.DI;
using SELDANOR.Framework.Service.Utils.Service;
using Unity;

namespace SELDANOR.Framework.Service.Utils.Tests;

public class EventServiceTests
{
    private sealed class UpperService(IUnityContainer container)
        : EventServiceBase<string, string>(container, container.GetLogger(10, 100, "log4net.config", 100), "upper")
    {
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
        Assert.Null(await service.RunAsync("fail"));
        Assert.Equal("from-appsettings", service.Configuration!["Service:Name"]);
    }
}
