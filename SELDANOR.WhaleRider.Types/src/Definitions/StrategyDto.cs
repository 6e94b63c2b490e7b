/*
 * Names a strategy by tying one trade plan to one risk policy through their identifiers.
 */
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class StrategyDto : ArtifactBaseDto
{
    [SchemaField("TRADE_PLAN_ID", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    public string? TradePlanId { get; set; }

    [SchemaField("RISK_POLICY_ID", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    public string? RiskPolicyId { get; set; }
}
