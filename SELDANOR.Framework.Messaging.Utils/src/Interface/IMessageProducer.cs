namespace SELDANOR.Framework.Messaging.Interface;

/// <summary>
/// Queues messages for sending; FlushAsync sends what is queued.
/// </summary>
public interface IMessageProducer
{
    void QueueMessage<T>(T dataObject, IDictionary<string, object> headers, params string[] groupKeys);
    Task FlushAsync();
}
