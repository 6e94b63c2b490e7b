/*
 * Configures bucketing: buckets span Count units of the GroupBy calendar interval and are reduced
 * by one aggregation, optionally over a 1-based inclusive position range.
 */
using System.ComponentModel;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions.TradePlan.Args;

public class BucketArgs
{
    [SchemaField("GROUP_BY", SchemaStructureKind.SCALAR, required: true, order: 1)]
    [Description("Calendar interval used to create buckets. Should be greater than or equal to the indicator interval. If smaller, the indicator interval is used.")]
    public Interval GroupBy { get; set; }

    [SchemaField("AGGREGATION", SchemaStructureKind.SCALAR, required: true, order: 2)]
    [Description("Aggregation applied to all values within each bucket (FIRST, LAST, AVG, SUM, MIN, MAX, COUNT).")]
    public Aggregation Aggregation { get; set; }

    /// <summary>
    /// The initializer sets 1, which stays when the property is never assigned.
    /// </summary>
    [SchemaField("COUNT", SchemaStructureKind.SCALAR, required: true, order: 3)]
    [Description("Number of GroupBy units per bucket. For example: GROUP_BY=WEEK, COUNT=3 creates 3-week buckets.")]
    public int Count { get; set; } = 1;

    /// <summary>
    /// Example: FROM_POSITION=2 and TO_POSITION=4 cover positions 2, 3 and 4 of a bucket, three
    /// values in all, since both ends are 1-based and inclusive.
    /// </summary>
    [SchemaField("FROM_POSITION", SchemaStructureKind.SCALAR, required: false, order: 4)]
    [Description("Optional 1-based starting position within the bucket.")]
    public int? FromPosition { get; set; }

    /// <summary>
    /// Both positions are nullable and set independently of each other.
    /// </summary>
    [SchemaField("TO_POSITION", SchemaStructureKind.SCALAR, required: false, order: 5)]
    [Description("Optional 1-based ending position within the bucket, inclusive.")]
    public int? ToPosition { get; set; }
}
