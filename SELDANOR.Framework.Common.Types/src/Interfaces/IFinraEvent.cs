namespace SELDANOR.Framework.Common.Types.Interfaces;

/// <summary>
/// Marks an event published by FINRA (short volume and short interest).
/// </summary>
public interface IFinraEvent
{
}
