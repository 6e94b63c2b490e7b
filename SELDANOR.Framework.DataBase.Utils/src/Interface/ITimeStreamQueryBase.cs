namespace SELDANOR.Framework.DataBase.Interface;

/// <summary>
/// A query service over a time-stream store.
/// </summary>
public interface ITimeStreamQueryBase
{
}
