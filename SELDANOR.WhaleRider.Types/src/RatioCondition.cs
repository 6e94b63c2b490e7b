/*
 * Pairs a threshold with a comparison operator, so a candle ratio such as 0.3 can be tested
 * against it.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

public class RatioCondition
{
    /// <summary>
    /// Both fields are required and non-nullable.
    /// </summary>
    [SchemaField(
        name: "VALUE",
        Kind = SchemaStructureKind.SCALAR,
        IsRequired = true)]
    [Description("The threshold value used for comparing a candle ratio (e.g. 0.3 means 30% of the candle range)")]
    public double Value { get; set; }

    [SchemaField(
        name: "OP",
        Kind = SchemaStructureKind.SCALAR,
        IsRequired = true)]
    [Description("The comparison operator applied between the actual ratio and the defined VALUE")]
    public ComparisonOp Operator { get; set; }
}
