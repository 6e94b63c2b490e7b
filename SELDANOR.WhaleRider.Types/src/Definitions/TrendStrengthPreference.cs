/*
 * States whether lines with lower or higher trend strength are preferred, per each member's
 * Description; LOW, value 0 and ranked 1, is the default.
 */
using System.ComponentModel;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public enum TrendStrengthPreference
    {
        [Description("Prefer lines with lower trend strength (flatter, more stable, mean-reverting behavior)")]
        [FieldPrecedence(1)]
        LOW,

        [Description("Prefer lines with higher trend strength (more directional, trend-like behavior)")]
        [FieldPrecedence(2)]
        HIGH
    }
}
