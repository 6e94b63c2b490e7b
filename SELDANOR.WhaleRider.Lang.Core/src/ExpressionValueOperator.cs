/*
 * One row of the operator table: the token, its group, the operand kinds it accepts, and the value
 * kind it produces.
 */
namespace SELDANOR.WhaleRider.Lang.Core
{
    public sealed class ExpressionValueOperator
    {
        public string Token { get; init; }

        public ExpressionOperatorGroup Group { get; init; }

        public ExpressionValueKind? LeftOperand { get; init; }

        public ExpressionValueKind? RightOperand { get; init; }

        public ExpressionValueKind Result { get; init; }
    }
}
