/*
 * Configures trend-line detection over swing points. The band picks the upper or lower line, and
 * the swing trio finds the swings. The remaining fields set how many swings a line needs, which
 * trend strengths are allowed, how candidate lines are ranked and how many recent swings are
 * examined.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class LineArgs
{
    [SchemaField("BAND", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("Specifies whether the line is evaluated against the upper or lower trend line band")]
    public LineBand Band { get; set; }

    [SchemaField("SWING_ATR_LOOKBACK", SchemaStructureKind.SCALAR, true, false, false, 1)]
    [Description("ATR lookback period for swing detection")]
    public int SwingAtrLookback { get; set; }
    [SchemaField("SWING_ATR_MULTIPLIER", SchemaStructureKind.SCALAR, true, false, false, 2)]
    [Description("ATR multiplier threshold for swing detection")]
    public double SwingAtrMultiplier { get; set; }

    [SchemaField("MIN_BARS_BETWEEN_SWINGS", SchemaStructureKind.SCALAR, true, false, false, 3)]
    [Description("Minimum number of bars required between consecutive swings")]
    public int MinBarsBetweenSwings { get; set; }

    [SchemaField("MIN_CONNECTED", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("Minimum number of swing points required to form a valid line")]
    public int MinConnected { get; set; }

    /// <summary>
    /// Strength is on a 0–1 scale; for example, with MIN 0 and MAX 0.1 only nearly flat lines
    /// remain, which is the effect the MAX description gives for low values.
    /// </summary>
    [SchemaField("MIN_TREND_STRENGTH", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("Minimum directional movement strength (0–1). 0 = flat, 1 = strong trend")]
    public double? MinTrendStrength { get; set; }

    [SchemaField("MAX_TREND_STRENGTH", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("Maximum directional movement strength (0–1). Lower values (e.g. 0.1) produce flatter support/resistance lines")]
    public double? MaxTrendStrength { get; set; }
    [SchemaField("TREND_STRENGTH_PREFERENCE", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("Preference when ranking lines: LOW favors flatter, range-like behavior (low trend strength), HIGH favors more directional, trend-like behavior")]
    public TrendStrengthPreference TrendStrengthPreference { get; set; }

    /// <summary>
    /// Nullable; the stated default of 10 is not set by an initializer in this class, so an omitted
    /// value stays null until a consumer applies one.
    /// </summary>
    [SchemaField("MAX_EXAMINED_SWINGS", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("Maximum number of recent swings examined when evaluating trend lines (default: 10)")]
    public int? MaxExaminedSwings { get; set; }
}
