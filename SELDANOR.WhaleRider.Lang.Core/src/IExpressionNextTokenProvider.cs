/*
 * Shapes for expression next-token completion. A request bundles the expression text, the cursor
 * position and both completion contexts. A result groups suggestions into identifiers, operators
 * and structural tokens, each built from the same item type. The provider contract takes an
 * already resolved state together with the prefix and tokens.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class ExpressionNextTokenRequest
{
    public string ExpressionText { get; init; }

    public int CursorIndex { get; init; }

    public CompletionRequestContext CompletionRequestContext
    { get; init; } = null!;

    public ExpressionCompletionContext ExpressionContext
    { get; init; } = null!;
}

public sealed class ExpressionNextTokenResult
{
    public IReadOnlyList<ExpressionNextTokenItem> Identifiers
    {
        get;
        init;
    }

    public IReadOnlyList<ExpressionNextTokenItem> Operators
    {
        get;
        init;
    }

    public IReadOnlyList<ExpressionNextTokenItem> StructuralTokens
    {
        get;
        init;
    }
}

public sealed class ExpressionNextTokenItem
{
    public string Label { get; init; }

    /// <summary>
    /// This can differ from Label. Enum members insert an "Identifier.Member" form while showing
    /// only the member.
    /// </summary>
    public string InsertText { get; init; }

    /// <summary>
    /// Null for operators and structural tokens, which have no description.
    /// </summary>
    public string? Description { get; init; }

    public ExpressionNextTokenItemKind Kind { get; init; }
}

public interface IExpressionNextTokenProvider
{
    ExpressionNextTokenResult GetNext(ExpressionState state, ExpressionCompletionContext context, string prefix, bool isTypingIdentifier, IReadOnlyList<ExpressionToken> tokens);
}
