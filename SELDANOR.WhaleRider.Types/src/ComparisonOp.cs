/*
 * Lists four threshold comparisons, each with a description attribute. Unlike
 * BinaryComparisonOperator, it has no equality member and no field precedence.
 */
using System.ComponentModel;

public enum ComparisonOp
{
    [Description("Checks if the value is strictly less than the specified threshold")]
    LessThan,

    [Description("Checks if the value is less than or equal to the specified threshold")]
    LessOrEqual,

    [Description("Checks if the value is strictly greater than the specified threshold")]
    GreaterThan,

    [Description("Checks if the value is greater than or equal to the specified threshold")]
    GreaterOrEqual
}
