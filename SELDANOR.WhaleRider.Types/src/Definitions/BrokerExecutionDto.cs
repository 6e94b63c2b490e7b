/*
 * Names an execution that runs a list of strategies against one broker account. It shares the
 * strategy list and ITradingExecution with SimulationDto but has an account id instead of
 * simulated cash and dates.
 */
using SELDANOR.Framework.Common.Types;
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class BrokerExecutionDto : ArtifactBaseDto, ITradingExecution
{
    [UniqueKey]
    [SchemaField("ACCOUNT_ID", SchemaStructureKind.SCALAR, true, false, false, 2)]
    [Description("Identifier of the broker account used for execution.")]
    public string? AccountId { get; set; }

    [SchemaField("STRATEGIES", SchemaStructureKind.SEQUENCE, true, false, false, 3)]
    [Description("Strategies to execute through the broker account, with optional equity allocation limits.")]
    public StrategyAllocationConfig[]? Strategies { get; set; }
}
