/*
 * Names a risk policy with three optional limits, each a percentage of account equity: maximum
 * risk per position, maximum position value and minimum position value.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class RiskPolicyDto : ArtifactBaseDto
{
    /// <summary>
    /// Each limit is nullable, so an unset limit stays null and can be told apart from a limit of
    /// 0.
    /// </summary>
    [SchemaField("MAX_POSITION_RISK_PCT", kind: SchemaStructureKind.SCALAR, isRequired: false)]
    [Description("Maximum position risk as a percentage of account equity.")]
    public double? MaxPositionRiskPercentFromEquity { get; set; }

    [SchemaField("MAX_POSITION_VALUE_PCT", kind: SchemaStructureKind.SCALAR, isRequired: false)]
    [Description("Maximum position value as a percentage of account equity.")]
    public double? MaxPositionValuePercentFromEquity { get; set; }

    [SchemaField("MIN_POSITION_VALUE_PCT", kind: SchemaStructureKind.SCALAR, isRequired: false)]
    [Description("Minimum position value as a percentage of account equity. Orders below this value are rejected.")]
    public double? MinPositionValuePercentFromEquity { get; set; }
}
