/*
 * Checks that MessageHandler, through MessageResolver, sends a message to the logic for its
 * nearest registered base type. The headers arrive as the first extra argument. A message type
 * with no logic is logged and skipped rather than thrown.
 */
using System.Collections.Concurrent;
using Newtonsoft.Json;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.Framework.Common.Utils;
using SELDANOR.Framework.Messaging.Interface;
using SELDANOR.Framework.Messaging.Types;

namespace SELDANOR.Framework.Messaging.Utils.Tests;

public class MessageHandlerTests
{
    /// <summary>
    /// Puppy derives from Dog, which derives from Animal. Only Animal and Dog have logic, so the
    /// resolver must walk up from Puppy and pick Dog.
    /// </summary>
    public class Animal { public string Name { get; set; } }
    public class Dog : Animal;
    public class Puppy : Dog;

    public class Logic<T>(string name, ConcurrentQueue<(string, object, object)> calls) : IBusinessLogic<T>
    {
        public Task RunAsync(T message, CancellationToken cancellationToken, params object[] args)
        {
            // Records the logic name, the message and args[0], where the handler passes the
            // headers.
            calls.Enqueue((name, message, args[0]));
            return Task.CompletedTask;
        }

        public Task CloseAsync() => Task.CompletedTask;
    }

    [Fact]
    public async Task DispatchesQueueMessageToMostSpecificLogicWithHeaders()
    {
        var logger = new RSLog4NetLogger(100, 200, "log4net.config", 1000);
        var calls = new ConcurrentQueue<(string, object, object)>();
        var handler = new MessageHandler(logger, new MessageResolver(logger, new Logic<Animal>("animal", calls), new Logic<Dog>("dog", calls)));
        // The message goes through a JSON round trip, as a queue body would, so DataObject arrives
        // as JSON that the handler must turn back into a Puppy.
        var body = JsonConvert.SerializeObject(new QueueMessage
        {
            DataObject = new Puppy { Name = "Rex" }, MessageType = typeof(Puppy), Headers = new Dictionary<string, object> { ["trace"] = "t1" }
        });

        await handler.RunAsync(JsonConvert.DeserializeObject<QueueMessage>(body), CancellationToken.None);
        // a type nobody handles is logged, not thrown
        await handler.RunAsync(new QueueMessage { DataObject = "{}", MessageType = typeof(GracefulShutdownEventDto) }, CancellationToken.None);

        // A single call shows the Animal logic did not also run and the unhandled type added
        // nothing.
        var (logic, message, headers) = Assert.Single(calls);
        Assert.Equal("dog", logic);
        Assert.Equal("Rex", Assert.IsType<Puppy>(message).Name);
        Assert.Equal("t1", ((IDictionary<string, object>)headers)["trace"]);
    }
}
