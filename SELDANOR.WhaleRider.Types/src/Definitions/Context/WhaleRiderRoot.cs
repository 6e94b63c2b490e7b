/*
 * Models the top-level document as five sections bound to schema keys through SchemaField: trade
 * plan, risk policy, strategy, simulation and broker execution. Their order values run from 1 to
 * 5.
 */
using System.ComponentModel;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions.Context;

public class WhaleRiderRoot
{
    /// <summary>
    /// All five sections are marked required and use the MAPPING structure kind rather than SCALAR
    /// or SEQUENCE.
    /// </summary>
    [SchemaField("TRADE_PLAN", SchemaStructureKind.MAPPING, required: true, order: 1)]
    [Description("Trade plan section")]
    public TradePlanDto TradePlan { get; set; }

    [SchemaField("RISK_POLICY", SchemaStructureKind.MAPPING, required: true, order: 2)]
    [Description("Risk policy section")]
    public RiskPolicyDto riskPolicy { get; set; }

    [SchemaField("STRATEGY", SchemaStructureKind.MAPPING, required: true, order: 3)]
    [Description("Strategy section")]
    public StrategyDto Strategy { get; set; }

    [SchemaField("SIMULATION", SchemaStructureKind.MAPPING, required: true, order: 4)]
    [Description("Simulation section")]
    public SimulationDto Simulation { get; set; }

    [SchemaField("BROKER_EXECUTION", SchemaStructureKind.MAPPING, required: true, order: 5)]
    [Description("Broker execution section")]
    public BrokerExecutionDto BrokerExecution { get; set; }
}
