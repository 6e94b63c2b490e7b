namespace SELDANOR.Framework.Service.Interface;

/// <summary>
/// Runs one-off tasks: StartAsync returns the task's id, which StopAsync takes.
/// </summary>
public interface IUnmanagedTaskRunner
{
    Task<string> StartAsync(IDictionary<string, string> environment);
    Task StopAsync(string taskArn);
}
