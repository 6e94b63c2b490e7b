using SELDANOR.Framework.Messaging.Types;

namespace SELDANOR.Framework.Messaging.Interface;

/// <summary>
/// Dispatches one queue message to its business logic without a queue listener.
/// </summary>
public interface IMessageHandler
{
    Task RunAsync(QueueMessage queueMessage, CancellationToken cancellationToken, params object[] args);
}
