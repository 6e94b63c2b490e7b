/*
 * Value kinds an expression can take; UNKNOWN comes first, so default(ExpressionValueKind) is
 * UNKNOWN.
 */
namespace  SELDANOR.WhaleRider.Lang.Core;
public enum ExpressionValueKind
{
    UNKNOWN,
    NUMERIC,
    BOOLEAN,
    STRING,
    ENUM
}
