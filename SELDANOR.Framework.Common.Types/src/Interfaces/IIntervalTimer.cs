/*
 * A disposable timer that is started with string parameters and stopped on demand.
 */
namespace SELDANOR.Framework.Common.Types.Interfaces;

public interface IIntervalTimer : IDisposable
{
    void Start(params string[] parameters);
    void Stop();
}
