/*
 * Links one strategy to an execution with an optional equity cap; for example, two strategies
 * capped at 60 each may together reach 120, as the description allows.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class StrategyAllocationConfig
{
    [SchemaField("STRATEGY_ID", SchemaStructureKind.SCALAR, true, false, false, 1)]
    [Description("Identifier of the strategy to execute.")]
    public string? StrategyId { get; set; }

    [SchemaField("MAX_EQUITY_ALLOCATION", SchemaStructureKind.SCALAR, false, false, false, 2)]
    [Description("Optional maximum percentage of account equity that may be allocated to this strategy. Allocations across strategies may exceed 100% to allow overlapping strategy capacity.")]
    public double? MaxEquityAllocationPercent { get; set; }
}
