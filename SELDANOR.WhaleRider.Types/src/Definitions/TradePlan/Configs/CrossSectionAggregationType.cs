/*
 * Names the functions for aggregating values across a cross-section, AVG to RANK, ranked 1 to 7 by
 * FieldPrecedence; AVG, value 0, is the default.
 */
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions.TradePlan.Configs
{
    public enum CrossSectionAggregationType
    {
        [FieldPrecedence(1)]
        AVG,
        [FieldPrecedence(2)]
        SUM,
        [FieldPrecedence(3)]
        MIN,
        [FieldPrecedence(4)]
        MAX,
        [FieldPrecedence(5)]
        COUNT,
        [FieldPrecedence(6)]
        PERCENTILE,
        [FieldPrecedence(7)]
        RANK
    }
}
