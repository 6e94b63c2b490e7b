/*
 * Configures a windowed aggregation: an optional grouping interval, where null puts all values in
 * one group, and the aggregation applied within each group.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public class WindowArgs
    {
        [SchemaField("GROUP_INTERVAL", required: false)]
        [Description("Optional time period used to group events (e.g. DAY, WEEK, MONTH). If omitted, all values are treated as a single group")]
        public Interval? Interval { get; set; }

        [SchemaField("AGGREGATION", required: true)]
        [Description("Type of aggregation applied over each group (FIRST, LAST, AVG, SUM, MIN, MAX, COUNT)")]
        public Aggregation AggregationType { get; set; }
    }
}
