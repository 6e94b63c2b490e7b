/*
 * Operator groups as bit flags, one bit each, so several groups combine with | into one value.
 */
namespace  SELDANOR.WhaleRider.Lang.Core;
[Flags]
public enum ExpressionOperatorGroup
{
    NONE        = 0,
    ARITHMETIC  = 1 << 0,
    RELATIONAL  = 1 << 1,
    EQUALITY    = 1 << 2,
    LOGICAL     = 1 << 3,
    TERNARY     = 1 << 4,
    PARENTHESIS = 1 << 5,
    /// <summary>
    /// ALL sets all six group bits, 1+2+4+8+16+32 = 63, while NONE (0) allows no group.
    /// </summary>
    ALL = ARITHMETIC | RELATIONAL | EQUALITY | LOGICAL | TERNARY | PARENTHESIS
}
