/*
 * Holds cross-section settings: a single required scalar, the aggregation type applied across the
 * cross-section.
 */
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions.TradePlan.Configs;

public class CrossSectionConfig
{
    [SchemaField("AGGREGATION", SchemaStructureKind.SCALAR, required: true, order: 2)]
    [System.ComponentModel.Description("Aggregation applied across the cross-section.")]
    public CrossSectionAggregationType Aggregation { get; set; }
}
