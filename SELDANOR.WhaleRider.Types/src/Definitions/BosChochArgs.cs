/*
 * Configures break-of-structure or change-of-character detection. The three swing-detection
 * settings come first, followed by an optional close-break flag and the required method and trend
 * side. The swing fields are the same trio used in FibonacciArgs and LineArgs.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class BosChochArgs
{
    [SchemaField("SWING_ATR_LOOKBACK", SchemaStructureKind.SCALAR, true, false, false, 1)]
    [Description("ATR lookback period for swing detection (ATR_ZIGZAG mode only)")]
    public int SwingAtrLookback { get; set; }
    [SchemaField("SWING_ATR_MULTIPLIER", SchemaStructureKind.SCALAR, true, false, false, 2)]
    [Description("ATR multiplier threshold for swing detection (ATR_ZIGZAG mode only)")]
    public double SwingAtrMultiplier { get; set; }

    [SchemaField("MIN_BARS_BETWEEN_SWINGS", SchemaStructureKind.SCALAR, true, false, false, 3)]
    [Description("Minimum number of bars required between consecutive swings")]
    public int MinBarsBetweenSwings { get; set; }

    [SchemaField("REQUIRE_CLOSE_BREAK", kind: SchemaStructureKind.SCALAR, isRequired: false)]
    [Description("If true, the candle must CLOSE beyond the level to confirm BOS / CHoCH (default: true)")]
    public bool? RequireCloseBreak { get; set; }

    [SchemaField("METHOD", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("Specifies whether this is a Break of Structure (BOS) or Change of Character (CHoCH)")]
    public BosChochMethod BosChochMethod { get; set; }

    [SchemaField("TREND_SIDE", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("Defines the trend context in which the BOS / CHoCH is evaluated")]
    public TrendSide TrendSide { get; set; }
}
