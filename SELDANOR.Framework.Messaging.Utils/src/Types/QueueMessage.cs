using MongoDB.Bson;

namespace SELDANOR.Framework.Messaging.Types;

/// <summary>
/// The envelope sent through the queue as JSON: the payload, its type, headers and the keys of its
/// FIFO group.
/// </summary>
public class QueueMessage
{
    public object DataObject { get; set; }

    public Type MessageType { get; set; }

    public IDictionary<string, object> Headers { get; set; }

    public string[] GroupKeys { get; set; }

    /// <summary>
    /// Messages with the same group keys are delivered in order; without keys a message type forms
    /// one group.
    /// </summary>
    public string GroupId => GroupKeys is { Length: > 0 } ? string.Join("_", GroupKeys) : MessageType?.Name;

    /// <summary>
    /// Unique per message and kept through the JSON round trip, so a redelivery is recognised.
    /// </summary>
    public string DeduplicationId { get; set; } = ObjectId.GenerateNewId().ToString();
}
