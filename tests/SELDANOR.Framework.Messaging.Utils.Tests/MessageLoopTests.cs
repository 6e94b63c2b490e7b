/*
 * Runs MessageLoop against the local SQS from SqsFixture. The chain is built as loop, then
 * listener, then consumer, then resolver, then business logic. The tests check dispatch by type,
 * dropping a redelivered duplicate, deleting handled messages, skipping unreadable ones, that
 * StartAsync returns while still listening, and the shutdown event on stop. Each test uses its own
 * FIFO queue on the shared server; the health check is optional.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Amazon.SQS.Model;
using Newtonsoft.Json;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Common.Utils;
using SELDANOR.Framework.Messaging.Interface;
using SELDANOR.Framework.Messaging.Types;

namespace SELDANOR.Framework.Messaging.Utils.Tests;

[Collection("sqs")]
public class MessageLoopTests(SqsFixture sqs)
{
    /// <summary>
    /// Message types that exist only so the resolver can route on them.
    /// </summary>
    public record Order(int Id);
    public record Tick(string Symbol);
    public record Slow(int Id);

    /// <summary>
    /// Records each message in arrival order so tests can assert order and duplicates.
    /// </summary>
    public class Logic<T>(ConcurrentQueue<object> handled) : IBusinessLogic<T>
    {
        public Task RunAsync(T message, CancellationToken cancellationToken, params object[] args)
        {
            handled.Enqueue(message);
            return Task.CompletedTask;
        }

        public Task CloseAsync() => Task.CompletedTask;
    }

    /// <summary>
    /// Signals when a Slow message arrives, then holds until the test releases it. This lets the
    /// loop be stopped while a message is still being handled.
    /// </summary>
    public class SlowLogic(TaskCompletionSource started, Task release) : IBusinessLogic<Slow>
    {
        public async Task RunAsync(Slow message, CancellationToken cancellationToken, params object[] args)
        {
            started.SetResult();
            await release;
        }

        public Task CloseAsync() => Task.CompletedTask;
    }

    /// <summary>
    /// Builds the same chain for every test. healthCheck may be null.
    /// </summary>
    private MessageLoop Loop(string url, IHealthCheckService healthCheck, params IBusinessLogic[] logics) =>
        new(sqs.Logger, new MessageListener(sqs.Logger, sqs.Client, url,
            new MessageConsumer(sqs.Logger, new MessageResolver(sqs.Logger, logics)), 10, 20, 5, 1), healthCheck);

    [Fact]
    public async Task DispatchesByTypeDropsDuplicateAndDeletesWhatItHandledBeforeStopping()
    {
        var url = await sqs.CreateFifoQueueAsync("loop");
        // The single group key becomes the FIFO group, so SQS hands the messages out strictly in
        // order.
        var order = new QueueMessage { DataObject = new Order(1), MessageType = typeof(Order), GroupKeys = ["g1"] };
        QueueMessage[] sent =
        [
            order, order, // the second is a redelivery: same body, so the same DeduplicationId
            new() { DataObject = new Tick("X"), MessageType = typeof(Tick), GroupKeys = ["g1"] },
            new() { DataObject = new Slow(2), MessageType = typeof(Slow), GroupKeys = ["g1"] },
        ];
        // The SQS deduplication ids d0 to d3 all differ, so SQS accepts both copies of the order.
        // Only the loop can drop the second copy, using the id in the body.
        await sqs.Client.SendMessageBatchAsync(url, sent.Select((m, i) => new SendMessageBatchRequestEntry($"e{i}", JsonConvert.SerializeObject(m))
        {
            MessageGroupId = m.GroupId, MessageDeduplicationId = $"d{i}"
        }).ToList());

        var handled = new ConcurrentQueue<object>();
        var slowStarted = new TaskCompletionSource();
        var release = new TaskCompletionSource();
        // Grabs a free port for the health endpoint, as LoopbackServer.FreePort does.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var health = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        var loop = Loop(url, new HealthCheckService(sqs.Logger, health),
            new Logic<Order>(handled), new Logic<Tick>(handled), new SlowLogic(slowStarted, release.Task));

        var running = Task.Run(loop.StartAsync);
        // Once Slow has started, Order and Tick have already been handled, because the group is
        // delivered in order.
        await slowStarted.Task.WaitAsync(TimeSpan.FromSeconds(20));
        using var http = new HttpClient();
        // The health check answers OK while the loop runs.
        Assert.Equal("OK", await http.GetStringAsync(health));

        // one FIFO group, so all before Slow were handled; stop while Slow is still being handled
        await loop.StopAsync();
        // Released only after StopAsync, so Slow finishes during shutdown and the loop can return.
        release.SetResult();
        await running.WaitAsync(TimeSpan.FromSeconds(20));

        // Order appears once despite being sent twice. Slow is absent because SlowLogic records
        // nothing.
        Assert.Equal(new object[] { new Order(1), new Tick("X") }, handled);
        var attributes = await sqs.Client.GetQueueAttributesAsync(url, ["All"]);
        // No message is left visible or in flight: the duplicate, and Slow, which finished during
        // shutdown, were deleted too.
        Assert.Equal(0, attributes.ApproximateNumberOfMessages + attributes.ApproximateNumberOfMessagesNotVisible);
        // Stopping the loop also stopped the health endpoint.
        await Assert.ThrowsAsync<HttpRequestException>(() => http.GetStringAsync(health));
    }

    [Fact]
    public async Task UnreadableMessagesAreSkippedAndLeftWhileTheLoopGoesOn()
    {
        var url = await sqs.CreateFifoQueueAsync("unreadable");
        // Two unreadable bodies: one is not JSON and one names a type that cannot be loaded. Each
        // sits in its own group so it cannot hold back the "good" group.
        string[] bodies = ["not json", "{\"MessageType\":\"No.Such.Type, Nowhere\"}",
            .. new[] { 1, 2 }.Select(i => JsonConvert.SerializeObject(new QueueMessage { DataObject = new Order(i), MessageType = typeof(Order) }))];
        for (var i = 0; i < bodies.Length; i++)
            await sqs.Client.SendMessageAsync(new SendMessageRequest(url, bodies[i]) { MessageGroupId = i < 2 ? $"bad{i}" : "good", MessageDeduplicationId = $"d{i}" });
        var handled = new ConcurrentQueue<object>();
        var loop = Loop(url, null, new Logic<Order>(handled));

        var running = Task.Run(loop.StartAsync);
        // Blocks this thread until both orders are handled. It also stops waiting early if the
        // loop has ended.
        SpinWait.SpinUntil(() => handled.Count == 2 || running.IsCompleted, TimeSpan.FromSeconds(20));
        await loop.StopAsync();
        await running.WaitAsync(TimeSpan.FromSeconds(20));

        Assert.Equal(new object[] { new Order(1), new Order(2) }, handled);
        var attributes = await sqs.Client.GetQueueAttributesAsync(url, ["All"]);
        // The two unreadable messages were not deleted and stay in the queue.
        Assert.Equal(2, attributes.ApproximateNumberOfMessages + attributes.ApproximateNumberOfMessagesNotVisible);
    }

    [Fact]
    public async Task StartReturnsToItsCallerWhileListening()
    {
        var loop = Loop(await sqs.CreateFifoQueueAsync("start"), null, new Logic<Order>(new ConcurrentQueue<object>()));

        // done once StartAsync has handed its task back
        var call = Task.Factory.StartNew(loop.StartAsync);
        var returned = call.Wait(TimeSpan.FromSeconds(5));
        await loop.StopAsync();
        await call.Unwrap().WaitAsync(TimeSpan.FromSeconds(20));

        Assert.True(returned);
    }

    [Fact]
    public async Task LoopWithoutHealthCheckSendsShutdownEventWhenStopped()
    {
        var handled = new ConcurrentQueue<object>();
        // Only logic for GracefulShutdownEventDto is registered, so the only thing handled is the
        // event the loop dispatches when stopped.
        var loop = Loop(await sqs.CreateFifoQueueAsync("idle"), null, new Logic<GracefulShutdownEventDto>(handled));

        var running = Task.Run(loop.StartAsync);
        await loop.StopAsync();
        await running.WaitAsync(TimeSpan.FromSeconds(20));

        Assert.IsType<GracefulShutdownEventDto>(Assert.Single(handled));
    }
}
