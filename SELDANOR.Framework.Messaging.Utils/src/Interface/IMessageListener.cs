namespace SELDANOR.Framework.Messaging.Interface;

/// <summary>
/// Receives messages of the transport's response type T until stopped.
/// </summary>
public interface IMessageListener<T>
{
    Task ListenAsync();
    Task StopAsync();
}
