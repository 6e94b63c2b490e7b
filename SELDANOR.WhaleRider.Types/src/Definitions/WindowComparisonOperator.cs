/*
 * Tells whether a value must fall inside or outside a window or range; IN is 0 and OUT is 1,
 * ranked 1 and 2.
 */
using System;
using System.ComponentModel;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    [Flags]
    public enum WindowComparisonOperator
    {
        [Description("Value occurs inside the defined window or range")]
        [FieldPrecedence(1)]
        IN,

        [Description("Value occurs outside the defined window or range")]
        [FieldPrecedence(2)]
        OUT
    }
}
