using Amazon.SQS.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SELDANOR.Framework.Messaging.Types;

namespace SELDANOR.Framework.Messaging.Utils.Tests;

[Collection("sqs")]
public class MessageSQSProducerTests(SqsFixture sqs)
{
    public record Order(int Id);

    private static (int Id, QueueMessage Body) Read(Message message)
    {
        var body = JsonConvert.DeserializeObject<QueueMessage>(message.Body);
        Assert.Equal(typeof(Order), body.MessageType);
        Assert.Equal("desk_7", message.Attributes["MessageGroupId"]);
        Assert.Equal(body.DeduplicationId, message.Attributes["MessageDeduplicationId"]);
        return (((JObject)body.DataObject)["Id"]!.Value<int>(), body);
    }

    [Fact]
    public async Task SendsFifoBatchesOnBatchSizeFlushAndDispose()
    {
        var url = await sqs.CreateFifoQueueAsync("producer");
        // buffer of 3 sent in batches of 2; the lead time is too long to play a part
        var producer = new MessageSQSProducer(sqs.Logger, sqs.Client, url, 3, 2, 50, 60_000, new AWSMsgRequestFifoVisitor());

        for (var id = 1; id <= 3; id++)
            producer.QueueMessage(new Order(id), new Dictionary<string, object>(), "desk", "7");
        Assert.Equal([1, 2, 3], (await sqs.ReceiveAsync(url, 3)).Select(m => Read(m).Id));

        producer.QueueMessage(new Order(4), null, "desk", "7");
        Assert.Empty(await sqs.ReceiveAsync(url, 1, 1));
        await producer.FlushAsync();
        Assert.Equal(4, Read(Assert.Single(await sqs.ReceiveAsync(url, 1))).Id);

        producer.QueueMessage(new Order(5), null, "desk", "7");
        producer.Dispose();
        Assert.Equal(5, Read(Assert.Single(await sqs.ReceiveAsync(url, 1))).Id);
    }

    [Fact]
    public async Task SendsOnLeadTime()
    {
        var url = await sqs.CreateFifoQueueAsync("leadtime");
        var producer = new MessageSQSProducer(sqs.Logger, sqs.Client, url, 10, 10, 50, 200, new AWSMsgRequestFifoVisitor());

        producer.QueueMessage(new Order(1), null, "desk", "7");

        Assert.Equal(1, Read(Assert.Single(await sqs.ReceiveAsync(url, 1))).Id);
        producer.Dispose();
    }
}
