namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Picks next-token suggestions from the resolved state, the typed prefix and the tokens before the
/// caret.
/// </summary>
public interface IExpressionNextTokenProvider
{
    ExpressionNextTokenResult GetNext(ExpressionState state, ExpressionCompletionContext context, string prefix, bool isTypingIdentifier, IReadOnlyList<ExpressionToken> tokens);
}
