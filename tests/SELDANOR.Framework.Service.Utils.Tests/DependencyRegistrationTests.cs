/*
 * Exercises the Unity registration extensions. The logger is registered once and reused. Business
 * logic and data fetchers are registered by name, and a resolver is built from logic names.
 * Listeners each get an SQS client for their own region, and a loop resolves without a health
 * check.
 */
using Amazon.SQS;
using Amazon.SQS.Model;
using SELDANOR.Framework.Messaging.Interface;
using SELDANOR.Framework.Service.Utils.DI;
using Unity;

namespace SELDANOR.Framework.Service.Utils.Tests;

public class DependencyRegistrationTests
{
    public class Logic : IBusinessLogic<string>
    {
        public Task RunAsync(string message, CancellationToken cancellationToken, params object[] args) => Task.CompletedTask;
        public Task CloseAsync() => Task.CompletedTask;
    }

    public class Fetcher : IDataFetcher<string>;

    /// <summary>
    /// Reads the single private IAmazonSQS field by reflection to find out which region's client
    /// was injected.
    /// </summary>
    private static string RegionOf(object owner) => ((IAmazonSQS)owner.GetType()
        .GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
        .Single(f => f.FieldType == typeof(IAmazonSQS)).GetValue(owner)!).Config.RegionEndpoint.SystemName;

    [Fact]
    public void RegistrationsResolveWithDefaultsPerRegionClientsAndNoHealthCheck()
    {
        // Dummy credentials let SQS clients be built without real ones.
        Sqs.UseDummyCredentials();
        var container = new UnityContainer();
        var logger = container.GetLogger(10, 100, "log4net.config", 100);
        // A second call with the same arguments returns the registered instance.
        Assert.Same(logger, container.GetLogger(10, 100, "log4net.config", 100));

        container.RegisterBusinessLogic<Logic>("logic");
        container.RegisterDataFetcher<Fetcher, string>("fetcher");
        Assert.IsType<Logic>(container.Resolve<IBusinessLogic>("logic"));
        Assert.IsType<Fetcher>(container.Resolve<IDataFetcher<string>>("fetcher"));

        container.RegisterMessageResolver("resolver", logger, ["logic"]);
        var resolver = container.Resolve<IMessageResolver>("resolver");
        // The resolver was built from the name "logic" and finds that logic for string messages.
        Assert.NotNull(resolver.GetBusinessLogicFunc(typeof(string)));
        container.RegisterMessageConsumer("consumer", logger, resolver, "us-east-1");
        container.RegisterMessageListener("east", logger, "consumer", "us-east-1", "http://127.0.0.1/q", 10, 10, 30, 1);
        container.RegisterMessageListener("west", logger, "consumer", "eu-west-1", "http://127.0.0.1/q", 10, 10, 30, 1);
        // The two listeners share one consumer but each gets a client for its own region.
        Assert.Equal("us-east-1", RegionOf(container.Resolve<IMessageListener<ReceiveMessageResponse>>("east")));
        Assert.Equal("eu-west-1", RegionOf(container.Resolve<IMessageListener<ReceiveMessageResponse>>("west")));

        container.RegisterMessageLoop("loop", logger, "east", "no-health-check");
        Assert.NotNull(container.Resolve<IMessageLoop>("loop"));
    }
}
