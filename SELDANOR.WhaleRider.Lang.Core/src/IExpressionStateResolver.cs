namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Works out what the caret is inside, such as an identifier or operator, from the tokens and the
/// caret offset.
/// </summary>
public interface IExpressionStateResolver
{
    /// <summary>
    /// Determines the semantic state of the expression at a given caret position.
    /// </summary>
    /// <param name="tokens">action.source.symbol == 'AAPL'</param>
    /// <param name="cursorIndex">8</param>
    /// <returns></returns>
    ExpressionState Resolve(IReadOnlyList<ExpressionToken> tokens, ExpressionCompletionContext context, int cursorIndex);
}
