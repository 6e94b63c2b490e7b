/*
 * Builds a timer from an interval and an async callback that takes a cancellation token and string
 * parameters.
 */
namespace SELDANOR.Framework.Common.Types.Interfaces;

public interface IIntervalTimerFactory
{
    IIntervalTimer Create(TimeSpan interval, Func<CancellationToken, string[], Task> callback);
}
