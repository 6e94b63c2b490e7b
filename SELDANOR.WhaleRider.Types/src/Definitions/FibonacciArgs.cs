/*
 * Configures a Fibonacci retracement check. The trend side fixes the direction, the swing trio
 * controls how swings are found, and Level picks the retracement ratio.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class FibonacciArgs
{
    [SchemaField("TREND_SIDE", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("Defines the market direction used to calculate the Fibonacci retracement")]
    public TrendSide TrendSide { get; set; }

    [SchemaField("SWING_ATR_LOOKBACK", SchemaStructureKind.SCALAR, true, false, false, 1)]
    [Description("ATR lookback period for swing detection (ATR_ZIGZAG mode only)")]
    public int SwingAtrLookback { get; set; }
    [SchemaField("SWING_ATR_MULTIPLIER", SchemaStructureKind.SCALAR, true, false, false, 2)]
    [Description("ATR multiplier threshold for swing detection (ATR_ZIGZAG mode only)")]
    public double SwingAtrMultiplier { get; set; }

    /// <summary>
    /// These swing fields repeat those in BosChochArgs and LineArgs, so a change to the
    /// swing-detection settings has to be made in each of these classes.
    /// </summary>
    [SchemaField("MIN_BARS_BETWEEN_SWINGS", SchemaStructureKind.SCALAR, true, false, false, 3)]
    [Description("Minimum number of bars required between consecutive swings")]
    public int MinBarsBetweenSwings { get; set; }

    [SchemaField("LEVEL", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("The Fibonacci retracement level to evaluate (e.g. 38.2%, 50%, 61.8%)")]
    public RetracementLevel Level { get; set; }
}
