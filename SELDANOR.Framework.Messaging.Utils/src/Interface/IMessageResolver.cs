namespace SELDANOR.Framework.Messaging.Interface;

/// <summary>
/// Finds the business logic that handles a message type.
/// </summary>
public interface IMessageResolver
{
    Func<object, CancellationToken, object[], Task> GetBusinessLogicFunc(Type messageType);
    Task CloseAsync();
}
