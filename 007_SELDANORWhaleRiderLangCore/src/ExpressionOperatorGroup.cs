using System;

namespace SELDANOR.WhaleRider.Lang.Core
{
    /// <summary>
    /// Values are single bits so that groups can be OR-combined into a mask for GetValueOperators.
    /// A new group needs the next unused bit.
    /// </summary>
    [Flags]
    public enum ExpressionOperatorGroup
    {
        ARITHMETIC = 1 << 0,
        RELATIONAL = 1 << 1,
        LOGICAL = 1 << 2,
        EQUALITY = 1 << 3,
    }
}
