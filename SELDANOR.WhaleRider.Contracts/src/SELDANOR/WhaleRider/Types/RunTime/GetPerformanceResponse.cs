using SELDANOR.Framework.Common.Types;
using SELDANOR.WhaleRider.Types.Definitions;

namespace SELDANOR.WhaleRider.Types.RunTime;

/// <summary>
/// Represents the response returned after requesting performance history
/// </summary>
/// <remarks>
/// The generic type <typeparamref name="T"/> allows this response to be used by both:
/// - Simulation history
/// - Account performance history
/// </remarks>
public class GetPerformanceResponse<T> 
{
    /// <summary>
    /// Grouping interval used when aggregating the returned results.
    /// </summary>
    [UniqueKey(int.MaxValue)]
    public PerformanceInterval GroupInterval { get; set; }

    /// <summary>
    /// Grouped history records.
    /// </summary>
    public List<T> Results { get; set; } = default!;
}
