/*
 * Runs on one message of type T, given a cancellation token.
 */
namespace SELDANOR.Framework.Messaging.Interface;

public interface IMessageConsumer<T>
{
    Task RunAsync(T message, CancellationToken cancellationToken);
}
