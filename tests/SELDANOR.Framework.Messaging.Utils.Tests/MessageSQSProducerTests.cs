/*
 * Tests MessageSQSProducer against the local SQS. Messages are buffered and sent in batches when
 * the buffer fills, on FlushAsync, on Dispose, and when the lead time expires. A rejected entry in
 * a batch and a batch that fails as a whole both surface to the caller as AmazonSQSException.
 */
using Amazon.SQS;
using Amazon.SQS.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SELDANOR.Framework.Messaging.Interface;
using SELDANOR.Framework.Messaging.Types;

namespace SELDANOR.Framework.Messaging.Utils.Tests;

[Collection("sqs")]
public class MessageSQSProducerTests(SqsFixture sqs)
{
    public record Order(int Id);

    // SQS takes a delay of at most 900 s
    public class LateVisitor : IMessageRequestVisitor<SendMessageBatchRequestEntry>
    {
        /// <summary>
        /// The tests rely on args[0] being the message's group key. The "late" entry gets 901 s,
        /// one past the limit, so SQS rejects it alone.
        /// </summary>
        public void Visit(SendMessageBatchRequestEntry messageRequest, params object[] args) =>
            messageRequest.DelaySeconds = Equals(args[0], "late") ? 901 : 0;
    }

    /// <summary>
    /// Checks the FIFO attributes as well. The keys "desk" and "7" yield the group id "desk_7", and
    /// the SQS deduplication id equals the one in the body.
    /// </summary>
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

        // The third message fills the buffer of 3, which sends all three with no flush, as batches
        // of 2 and 1.
        for (var id = 1; id <= 3; id++)
            producer.QueueMessage(new Order(id), new Dictionary<string, object>(), "desk", "7");
        Assert.Equal([1, 2, 3], (await sqs.ReceiveAsync(url, 3)).Select(m => Read(m).Id));

        // A fourth message stays buffered, so a one-second receive finds nothing.
        producer.QueueMessage(new Order(4), null, "desk", "7");
        Assert.Empty(await sqs.ReceiveAsync(url, 1, 1));
        await producer.FlushAsync();
        Assert.Equal(4, Read(Assert.Single(await sqs.ReceiveAsync(url, 1))).Id);

        // Dispose sends what is still buffered.
        producer.QueueMessage(new Order(5), null, "desk", "7");
        producer.Dispose();
        Assert.Equal(5, Read(Assert.Single(await sqs.ReceiveAsync(url, 1))).Id);
    }

    [Fact]
    public async Task FailedEntriesAndFailedBatchesReachTheCaller()
    {
        // A standard queue, not FIFO, so the visitor's delay is used and no FIFO attributes are
        // needed.
        var url = (await sqs.Client.CreateQueueAsync("failures")).QueueUrl;
        var producer = new MessageSQSProducer(sqs.Logger, sqs.Client, url, 10, 10, 50, 60_000, new LateVisitor());
        QueueMessage Queued(int id, string group) => new() { DataObject = new Order(id), MessageType = typeof(Order), GroupKeys = [group] };

        // one batch: the late entry fails, the others are sent
        await Assert.ThrowsAsync<AmazonSQSException>(() => producer.InsertAsync([Queued(1, "now"), Queued(2, "late"), Queued(3, "now")]));
        // The two good entries were delivered even though the call threw.
        Assert.Equal(2, (await sqs.ReceiveAsync(url, 2)).Count);

        // With the queue deleted, the whole batch fails instead of one entry.
        await sqs.Client.DeleteQueueAsync(url);
        await Assert.ThrowsAsync<AmazonSQSException>(() => producer.InsertAsync(Queued(4, "now")));
        producer.Dispose();
    }

    [Fact]
    public async Task SendsOnLeadTime()
    {
        var url = await sqs.CreateFifoQueueAsync("leadtime");
        // The buffer of 10 never fills, so only the 200 ms lead time can send the message.
        var producer = new MessageSQSProducer(sqs.Logger, sqs.Client, url, 10, 10, 50, 200, new AWSMsgRequestFifoVisitor());

        producer.QueueMessage(new Order(1), null, "desk", "7");

        Assert.Equal(1, Read(Assert.Single(await sqs.ReceiveAsync(url, 1))).Id);
        producer.Dispose();
    }
}
