/*
 * Names the two trend directions, BULLISH and BEARISH, ranked 1 and 2; BULLISH, value 0, is the
 * default.
 */
using System.ComponentModel;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public enum TrendSide
    {
        [Description("Upward trend conditions")]
        [FieldPrecedence(1)]
        BULLISH,

        [Description("Downward trend conditions")]
        [FieldPrecedence(2)]
        BEARISH
    }
}
