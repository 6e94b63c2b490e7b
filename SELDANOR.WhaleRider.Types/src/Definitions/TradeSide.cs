/*
 * Names the two trade directions, LONG and SHORT, with descriptions and FieldPrecedence ranks 1
 * and 2; LONG, value 0, is the default.
 */
using System.ComponentModel;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public enum TradeSide
    {
        [Description("Buy-side trading direction, profiting from rising prices")]
        [FieldPrecedence(1)]
        LONG,

        [Description("Sell-side trading direction, profiting from falling prices")]
        [FieldPrecedence(2)]
        SHORT
    }
}
