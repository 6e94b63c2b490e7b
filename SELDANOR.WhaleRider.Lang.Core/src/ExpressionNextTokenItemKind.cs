/*
 * Classifies a suggested next-token item as identifier, operator or structural, three members in
 * all.
 */
namespace  SELDANOR.WhaleRider.Lang.Core;
public enum ExpressionNextTokenItemKind
{
    IDENTIFIER,
    OPERATOR,
    STRUCTURAL
}
