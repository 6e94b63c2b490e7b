/*
 * Runs a message listener service end to end against a local SQS endpoint, from the queue to the
 * business logic and back to an empty queue. The test creates a queue and passes its URL through
 * the environment. QuoteService's registration then builds, in a Unity container, the business
 * logic, resolver, consumer, listener and loop, each found by name. One serialized QueueMessage is
 * sent, and QuoteLogic reports the decoded Quote through a static TaskCompletionSource. The
 * service is then stopped and the queue checked. Sqs.Start has to run before the service resolves
 * any client, because it sets the endpoint variable those clients read.
 */
using Amazon.SQS;
using Amazon.SQS.Model;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Messaging.Interface;
using SELDANOR.Framework.Messaging.Types;
using SELDANOR.Framework.Service.Interface;
using SELDANOR.Framework.Service.Utils.DI;
using SELDANOR.Framework.Service.Utils.Service;
using SELDANOR.Framework.Messaging.Utils.Tests;
using Unity;

namespace SELDANOR.Framework.Service.Utils.Tests;

/// <summary>
/// Region-only clients, as the registration helpers build them, reach the tests' moto_server through
/// AWS_ENDPOINT_URL_SQS.
/// </summary>
public static class Sqs
{
    public static void UseDummyCredentials()
    {
        // The SDK signs every request and looks up credentials first, so these variables let that
        // lookup succeed against the local endpoint.
        Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", "test");
        Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", "test");
    }

    public static SqsFixture Start()
    {
        var sqs = new SqsFixture();
        UseDummyCredentials();
        // Environment variables are process-wide, so every SQS client created after this call
        // reaches the fixture's endpoint, in this test or any later one.
        Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SQS", sqs.Client.Config.ServiceURL);
        return sqs;
    }
}

public class MessageListenerServiceTests
{
    public record Quote(string Symbol);

    public class QuoteLogic : IBusinessLogic<Quote>
    {
        /// <summary>
        /// Static because the container builds QuoteLogic itself and the test never holds the
        /// instance. RunContinuationsAsynchronously keeps the test's continuation off the thread
        /// that is running the business logic.
        /// </summary>
        public static readonly TaskCompletionSource<Quote> Received = new(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// TrySetResult keeps only the first message and returns false for any later one. The bool
        /// is wrapped in a completed task, so RunAsync does not fail when a second message arrives.
        /// </summary>
        public Task RunAsync(Quote message, CancellationToken cancellationToken, params object[] args) => Task.FromResult(Received.TrySetResult(message));
        public Task CloseAsync() => Task.CompletedTask;
    }

    private sealed class QuoteService(IUnityContainer container, IRSLogger logger) : MessageListenerServiceBase(container, logger, "quotes")
    {
        public override IDependencyRegistration<IMessageLoop> Create(IUnityContainer container, string serviceTypeName) =>
            new Registration(serviceTypeName, _logger, container, _configuration);
    }

    private sealed class Registration(string name, IRSLogger logger, IUnityContainer container, IConfiguration config)
        : DependencyRegistrationBase<IMessageLoop>(name, logger, container, config)
    {
        public override IMessageLoop Register()
        {
            // Order matters: the resolver lists the business logic by the name "quote", the
            // consumer is given the resolved resolver, the listener names "consumer" and the loop
            // names "listener". Each must be registered before the one that refers to it.
            _container.RegisterBusinessLogic<QuoteLogic>("quote");
            _container.RegisterMessageResolver("resolver", _logger, ["quote"]);
            _container.RegisterMessageConsumer("consumer", _logger, _container.Resolve<IMessageResolver>("resolver"), "us-east-1");
            // The queue URL comes from configuration under Quotes:QueueUrl, which the test
            // supplies as the environment variable Quotes__QueueUrl.
            _container.RegisterMessageListener("listener", _logger, "consumer", "us-east-1", _config["Quotes:QueueUrl"], 10, 10, 30, 1);
            _container.RegisterMessageLoop(_registrationName, _logger, "listener", "no-health-check");
            return _container.Resolve<IMessageLoop>(_registrationName);
        }
    }

    [Fact]
    public async Task HostsTheLoopThatRunsTheBusinessLogicUntilStopped()
    {
        using var sqs = Sqs.Start();
        var queueUrl = (await sqs.Client.CreateQueueAsync("quotes")).QueueUrl;
        Environment.SetEnvironmentVariable("Quotes__QueueUrl", queueUrl);
        var container = new UnityContainer();
        var service = new QuoteService(container, container.GetLogger(10, 100, "log4net.config", 100));
        // StartAsync runs on a pool thread so the test can go on sending. It is awaited only after
        // StopAsync, and with a time limit.
        var running = Task.Run(service.StartAsync);

        // The body is the QueueMessage envelope as JSON: the Quote as data, its CLR type and an
        // empty header map.
        await sqs.Client.SendMessageAsync(queueUrl, JsonConvert.SerializeObject(new QueueMessage
        {
            DataObject = new Quote("AAPL"), MessageType = typeof(Quote), Headers = new Dictionary<string, object>()
        }));
        // The 30-second WaitAsync throws TimeoutException if the logic never runs, so a broken
        // pipeline fails the test instead of hanging it.
        var quote = await QuoteLogic.Received.Task.WaitAsync(TimeSpan.FromSeconds(30));
        await service.StopAsync();
        await running.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal("AAPL", quote.Symbol);
        var left = await sqs.Client.GetQueueAttributesAsync(queueUrl, ["All"]);
        // Both counts at zero mean the message was deleted after processing, not merely hidden
        // while in flight.
        Assert.Equal((0, 0), (left.ApproximateNumberOfMessages, left.ApproximateNumberOfMessagesNotVisible));
    }
}
