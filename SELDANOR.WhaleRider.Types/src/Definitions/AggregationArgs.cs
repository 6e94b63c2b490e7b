/*
 * Holds the one required setting, the aggregation kind applied over each group, published in the
 * schema under the key TYPE.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class AggregationArgs
{
    [SchemaField("TYPE", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("Type of aggregation applied over each group (FIRST, LAST, AVG, SUM, MIN, MAX, COUNT)")]
    public Aggregation AggregationType { get; set; }
}
