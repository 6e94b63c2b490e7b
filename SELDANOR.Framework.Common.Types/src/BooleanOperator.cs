namespace SELDANOR.Framework.Common.Types;

/// <summary>
/// Filter operators. The comparison names follow System.Linq.Expressions.ExpressionType, so
/// Filter.Build resolves a node type by name; names that mean the same operator share its value.
/// </summary>
public enum BooleanOperator
{
    Equal,
    EQUAL = Equal,
    NotEqual,
    GreaterThan,
    GreaterThanOrEqual,
    LessThan,
    LessThanOrEqual,
    And,
    AndAlso = And,
    Or,
    OrElse = Or,
    OR_ELSE = Or
}
