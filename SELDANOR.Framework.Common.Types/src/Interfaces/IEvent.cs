namespace SELDANOR.Framework.Common.Types.Interfaces;

/// <summary>
/// Marks a market or company event.
/// </summary>
public interface IEvent
{
}
