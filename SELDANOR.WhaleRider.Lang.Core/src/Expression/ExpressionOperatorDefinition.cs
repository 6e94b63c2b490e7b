/*
 * Holds an operator's token text together with its required ExpressionOperatorGroup value.
 */
namespace SELDANOR.WhaleRider.Lang.Core.Expression
{
    public sealed class ExpressionOperatorDefinition
    {
        public required string Token { get; init; }
        public required ExpressionOperatorGroup Groups { get; init; }
    }
}
