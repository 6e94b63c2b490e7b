namespace SELDANOR.Framework.Listener.Interface;

/// <summary>
/// Something a listener service runs: StartAsync listens until StopAsync or the end of its input.
/// </summary>
public interface IListener
{
    Task StartAsync(params string[] parameters);
    Task StopAsync();
}
