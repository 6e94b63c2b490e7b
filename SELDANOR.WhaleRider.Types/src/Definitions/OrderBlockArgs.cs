/*
 * Holds the settings of an order block step: the ratio of gap body to candle size, the trend side,
 * a filter for the BOS or CHOCH method, the swing detection parameters, and whether a candle must
 * close beyond the level.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public class OrderBlockArgs
    {
        [SchemaField("FVG_BODY_RATIO", required: true)]
        [Description("Minimum required ratio between the Fair Value Gap body and the total candle size")]
        public double FvgBodyRatio { get; set; }

        [SchemaField("TREND_SIDE", required: true)]
        [Description("Defines whether the order block is evaluated in a bullish or bearish context")]
        public TrendSide TrendSide { get; set; }

        [SchemaField("BOS_CHOCH_METHOD", required: true)]
        [Description("Optional filter to require a specific BOS or CHOCH event type")]
        public BosChochMethod? BosChochMethod { get; set; }

        /// <summary>
        /// These three swing fields use the same keys, kinds and order numbers as the first three
        /// fields of SwingPointArgs, so both steps read their swing settings under the same names.
        /// </summary>
        [SchemaField("SWING_ATR_LOOKBACK", SchemaStructureKind.SCALAR, true, false, false, 1)]
        [Description("ATR lookback period for swing detection (ATR_ZIGZAG mode only)")]
        public int SwingAtrLookback { get; set; }

        [SchemaField("SWING_ATR_MULTIPLIER", SchemaStructureKind.SCALAR, true, false, false, 2)]
        [Description("ATR multiplier threshold for swing detection (ATR_ZIGZAG mode only)")]
        public double SwingAtrMultiplier { get; set; }

        [SchemaField("MIN_BARS_BETWEEN_SWINGS", SchemaStructureKind.SCALAR, true, false, false, 3)]
        [Description("Minimum number of bars required between consecutive swings")]
        public int MinBarsBetweenSwings { get; set; }

        [SchemaField("REQUIRE_CLOSE_BREAK", required: true)]
        [Description("Indicates whether a candle must close beyond the level to confirm the break (default: true)")]
        public bool? RequireCloseBreak { get; set; }
    }
}
