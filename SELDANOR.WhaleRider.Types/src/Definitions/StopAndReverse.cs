/*
 * Names the stop-and-reverse methods a trade can use, each with a Description of how it places its
 * stop and a FieldPrecedence rank from 1 to 5.
 */
using System.ComponentModel;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public enum StopAndReverse
    {
        /// <summary>
        /// ATR_TRAILING_STOP has underlying value 0, so default(StopAndReverse) is
        /// ATR_TRAILING_STOP, while its FieldPrecedence is 1.
        /// </summary>
        [Description("ATR-based trailing stop that adjusts with volatility")]
        [FieldPrecedence(1)]
        ATR_TRAILING_STOP,

        [Description("SuperTrend indicator based on ATR and median price")]
        [FieldPrecedence(2)]
        SUPER_TREND,

        [Description("Stop based on recent price volatility")]
        [FieldPrecedence(3)]
        VOLATILITY_STOP,

        [Description("Parabolic SAR based on accelerating price movement")]
        [FieldPrecedence(4)]
        PARABOLIC,

        [Description("Chandelier Exit based on ATR and recent highs/lows")]
        [FieldPrecedence(5)]
        CHANDELIER_EXIT
    }
}
