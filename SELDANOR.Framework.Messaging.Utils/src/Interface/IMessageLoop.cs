/*
 * A message loop that is started and stopped asynchronously.
 */
namespace SELDANOR.Framework.Messaging.Interface;

public interface IMessageLoop
{
    Task StartAsync();
    Task StopAsync();
}
