namespace  SELDANOR.WhaleRider.Lang.Core;
/// <summary>
/// Whether the caret expects a fresh operand or sits inside a value, where whitespace changes the
/// suggestion.
/// </summary>
public enum ExpressionValueState
{
    // Default state / expected state -> whitespace doesn't impact anything.
    EXPECT_VALUE,
    // needs to be a specific value operator/operand token -> whitespace is relevant -> unless the caret position is the end.
    IN_VALUE_EXPRESSION
}
