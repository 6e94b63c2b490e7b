/*
 * A listener service with asynchronous start and stop.
 */
namespace SELDANOR.Framework.Service.Interface;

public interface IListenerService
{
    Task StartAsync();
    Task StopAsync();
}
