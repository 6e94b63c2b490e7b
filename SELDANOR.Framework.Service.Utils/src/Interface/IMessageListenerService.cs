/*
 * Starts and stops a service that listens for messages.
 */
namespace SELDANOR.Framework.Service.Interface;

public interface IMessageListenerService
{
    Task StartAsync();
    Task StopAsync();
}
