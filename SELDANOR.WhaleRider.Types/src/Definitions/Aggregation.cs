using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions;

/// <summary>
/// Defines how to aggregate data within buckets after grouping
/// </summary>
public enum Aggregation
{
    /// <summary>
    /// Take the first value in each bucket (collapse)
    /// </summary>
    [FieldPrecedence(1)]
    FIRST,

    /// <summary>
    /// Take the last value in each bucket (collapse)
    /// </summary>
    [FieldPrecedence(2)]
    LAST,

    /// <summary>
    /// Calculate the average of values in each bucket (collapse)
    /// </summary>
    [FieldPrecedence(3)]
    AVG,

    /// <summary>
    /// Calculate the sum of values in each bucket (collapse)
    /// </summary>
    [FieldPrecedence(4)]
    SUM,

    /// <summary>
    /// Take the minimum value in each bucket (collapse)
    /// </summary>
    [FieldPrecedence(5)]
    MIN,

    /// <summary>
    /// Take the maximum value in each bucket (collapse)
    /// </summary>
    [FieldPrecedence(6)]
    MAX,

    /// <summary>
    /// Count the number of values in each bucket (collapse)
    /// </summary>
    [FieldPrecedence(7)]
    COUNT
}
