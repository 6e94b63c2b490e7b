namespace SELDANOR.Framework.Common.Types.Interfaces;

/// <summary>
/// A stored entity that can give the filter which finds it again.
/// </summary>
public interface IDto
{
    Filter ToFilter();
}
