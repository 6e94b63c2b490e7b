namespace SELDANOR.Framework.Messaging.Interface;

/// <summary>
/// A handler of messages. The resolver calls a public RunAsync(message, CancellationToken, object[])
/// of the implementing class, with the message headers as the only argument.
/// </summary>
public interface IBusinessLogic
{
    Task CloseAsync();
}

/// <summary>
/// Handles messages of type T.
/// </summary>
public interface IBusinessLogic<T> : IBusinessLogic
{
    Task RunAsync(T message, CancellationToken cancellationToken, params object[] args);
}

/// <summary>
/// Handles messages of type T and returns a TReturn.
/// </summary>
public interface IBusinessLogic<T, TReturn> : IBusinessLogic
{
    Task<TReturn> RunAsync(T message, CancellationToken cancellationToken, params object[] args);
}
