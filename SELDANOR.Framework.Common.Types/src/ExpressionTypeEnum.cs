namespace SELDANOR.Framework.Common.Types;

/// <summary>
/// The kinds of expression node that Filter.Build tells apart.
/// </summary>
public enum ExpressionTypeEnum
{
    UNKNOWN,
    BINARY,
    MEMBER,
    UNARY,
    CONSTANT
}
