/*
 * Configures a stop-and-reverse step: the stop method, the long or short trade side that some
 * methods use, and the ATR multiple that sets how far the stop sits from price.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public class SARArgs
    {
        [SchemaField("TYPE", required: true)]
        [Description("Type of stop-and-reverse calculation to use (e.g. ATR_TRAILING_STOP, SUPER_TREND, CHANDELIER_EXIT)")]
        public StopAndReverse Type { get; set; }

        [SchemaField("TRADE_SIDE", required: true)]
        [Description("Defines whether the stop is calculated for a LONG or SHORT trade context (used by certain types like CHANDELIER_EXIT)")]
        public TradeSide TradeSide { get; set; }

        [SchemaField("ATR_MULTIPLIER", required: true)]
        [Description("ATR multiplier used to determine the distance of the stop from price")]
        public double AtrMultiplier { get; set; }
    }
}
