/*
 * Handles one event of type T, with cancellation, and returns a TReturn.
 */
namespace SELDANOR.Framework.EventHandling.Interface;

public interface IEventHandler<T, TReturn>
{
    Task<TReturn> RunAsync(T evt, CancellationToken cancellationToken);
}
