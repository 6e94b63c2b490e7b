namespace SELDANOR.Framework.Service.Interface;

/// <summary>
/// Starts and stops a long-running service.
/// </summary>
public interface IManagedTaskRunner
{
    Task StartAsync();
    Task StopAsync();
}
