namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Splits expression text into tokens; the cursor index lets the token under the caret be marked.
/// </summary>
public interface IExpressionTokenizer
{
    /// <summary>
    /// Tokenize given expression to list of tokens
    /// </summary>
    /// <param name="expressionText"></param>
    /// <param name="cursorIndex"></param>
    /// <returns></returns>
    IReadOnlyList<ExpressionToken> Tokenize(string expressionText, int cursorIndex);
}
