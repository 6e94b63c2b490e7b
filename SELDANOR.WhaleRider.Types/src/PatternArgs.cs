/*
 * Groups optional constraints on a candle's body and wick ratios with a required candle direction.
 * Each ratio constraint is a RatioCondition nested as a mapping.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

public class PatternArgs
{
    /// <summary>
    /// Null leaves the body ratio unconstrained; the same holds for both wick constraints below.
    /// </summary>
    [SchemaField(
        name: "BODY",
        Kind = SchemaStructureKind.MAPPING)]
    [Description("Constraint applied to the candle body ratio (|Close - Open| / Range). Used to control how large or small the body must be")]
    public RatioCondition? Body { get; set; }

    [SchemaField(
        name: "LOWER_WICK",
        Kind = SchemaStructureKind.MAPPING)]
    [Description("Constraint applied to the lower wick ratio ((min(Open, Close) - Low) / Range). Used to detect rejection from lower prices")]
    public RatioCondition? LowerWick { get; set; }

    [SchemaField(
        name: "UPPER_WICK",
        Kind = SchemaStructureKind.MAPPING)]
    [Description("Constraint applied to the upper wick ratio ((High - max(Open, Close)) / Range). Used to detect rejection from higher prices")]
    public RatioCondition? UpperWick { get; set; }

    /// <summary>
    /// This is the only required field here and a non-nullable enum, so unless it is set it holds
    /// the enum's default value.
    /// </summary>
    [SchemaField(
        name: "DIRECTION",
        Kind = SchemaStructureKind.SCALAR,
        IsRequired = true)]
    [Description("Defines the required candle direction: Bullish (Close > Open) or Bearish (Close < Open)")]
    public CandleDirection Direction { get; set; }
}
