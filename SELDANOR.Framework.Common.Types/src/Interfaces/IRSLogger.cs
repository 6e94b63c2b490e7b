namespace SELDANOR.Framework.Common.Types.Interfaces;

/// <summary>
/// The logger every service is handed. Log queues the message; flush asks for it to be written at once.
/// </summary>
public interface IRSLogger
{
    void Log(RSLogLevel level, string message, bool flush = false);

    Task LogAsync(RSLogLevel level, string message, bool flush = false);

    Task FlushAsync();
}
