/*
 * Immutable record of one piece of an expression: its kind, its text, its start and end indexes,
 * and an optional value kind.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class ExpressionToken
{
    public ExpressionTokenKind Kind { get; init; }

    public string Text { get; init; }

    public int StartIndex { get; init; }

    public int EndIndex { get; init; }

    public ExpressionValueKind? ValueKind { get; init; }
}
