/*
 * A health check service that is started and stopped asynchronously.
 */
namespace SELDANOR.Framework.Common.Types.Interfaces;

public interface IHealthCheckService
{
    Task StartAsync();
    Task StopAsync();
}
