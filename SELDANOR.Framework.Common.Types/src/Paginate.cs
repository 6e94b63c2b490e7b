namespace SELDANOR.Framework.Common.Types;

/// <summary>
/// Skips Skip items, then takes at most Limit.
/// </summary>
public class Paginate
{
    public Paginate(int skip, int limit)
    {
        this.Skip = skip;
        this.Limit = limit;
    }

    public int Skip { get; }
    public int Limit { get; }
}
