/*
 * Names a simulation that runs a list of strategies over a historical window, starting from a
 * given cash balance, with optional margin settings. It shares the strategy list and
 * ITradingExecution with BrokerExecutionDto.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class SimulationDto : ArtifactBaseDto, ITradingExecution
{
    [SchemaField("STRATEGIES", SchemaStructureKind.SEQUENCE, true, false, false, 2)]
    [Description("Strategies to execute in the simulation, with optional equity allocation limits.")]
    public StrategyAllocationConfig[]? Strategies { get; set; }
    [SchemaField("INITIAL_CASH", SchemaStructureKind.SCALAR, true, false, false, 3)]
    [Description("Initial account cash value for the simulation")]
    public double InitialCashValue { get; set; }

    [SchemaField("FROM", SchemaStructureKind.SCALAR, true, false, false, 4)]
    [Description("Start date/time of historical data used in the simulation")]
    public DateTime FromEventOccurAt { get; set; }

    [SchemaField("TO", SchemaStructureKind.SCALAR, true, false, false, 5)]
    [Description("End date/time of historical data used in the simulation")]
    public DateTime ToEventOccurAt { get; set; }

    /// <summary>
    /// Margin is a nested mapping rather than a scalar and may be null, in which case none of the
    /// MarginConfig rates are supplied.
    /// </summary>
    [SchemaField("MARGIN", SchemaStructureKind.MAPPING, false, false, false, 6)]
    [Description("Optional margin requirements and financing costs for the simulation.")]
    public MarginConfig? Margin { get; set; }
}
