/*
 * Names the two security kinds, STOCK and ETF, ranked 1 and 2 by FieldPrecedence.
 */
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public enum Security
    {
        [FieldPrecedence(1)]
        STOCK,
        [FieldPrecedence(2)]
        ETF
    }
}
