/*
 * Configures swing point detection: the ATR lookback and multiplier used in ATR_ZIGZAG mode, the
 * minimum number of bars between consecutive swings, and whether highs or lows are detected.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public class SwingPointArgs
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

        /// <summary>
        /// DIRECTION is the only field here that OrderBlockArgs lacks; the other three keys are
        /// shared with it.
        /// </summary>
        [SchemaField("DIRECTION", SchemaStructureKind.SCALAR, true, false, false, 4)]
        [Description("Defines whether to detect a swing HIGH or a swing LOW")]
        public SwingDirection Direction { get; set; }
    }
}
