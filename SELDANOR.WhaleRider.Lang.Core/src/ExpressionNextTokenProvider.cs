/*
 * Turns an already resolved expression state into three lists of completion suggestions:
 * identifiers or enum members, value operators, and structural tokens. GetNext picks which lists
 * to fill from the state's ValueState and ExpectedValueKind. It filters each list by the typed
 * prefix, ignoring case, and returns the lists together. When an enum value is expected,
 * BuildEnumMemberSuggestions uses GetLeftIdentifier to walk the tokens backwards and offers that
 * identifier's allowed values. Operators come from the registry and are kept only where both the
 * state's and the context's operator groups allow them.
 */
using System.Reflection;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Schema;
namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class ExpressionNextTokenProvider : IExpressionNextTokenProvider
{
    private readonly IRSLogger _logger;
    /// <summary>
    /// Queried with ALL groups on every GetNext call; the group filtering happens afterwards in
    /// GetNext.
    /// </summary>
    private readonly IExpressionOperatorRegistry _operatorRegistry;

    /// <summary>
    /// Both dependencies are required, and a null for either throws at construction rather than on
    /// first use.
    /// </summary>
    public ExpressionNextTokenProvider(
        IRSLogger logger,
        IExpressionOperatorRegistry operatorRegistry)
    {
        _logger = logger
            ?? throw new ArgumentNullException(nameof(logger));

        _operatorRegistry = operatorRegistry
            ?? throw new ArgumentNullException(nameof(operatorRegistry));
    }

    /// <summary>
    /// Only state is mandatory. A null context falls back to ExpressionContext.Default and a null
    /// prefix to empty, so filtering never sees null. tokens is read only on the enum path.
    /// </summary>
    public ExpressionNextTokenResult GetNext(
        ExpressionState state,
        ExpressionCompletionContext context,
        string prefix,
        bool isTypingIdentifier,
        IReadOnlyList<ExpressionToken> tokens)
    {
        if (state == null)
        {
            throw new ArgumentNullException(nameof(state));
        }

        // Later steps read context.Identifiers and context.PermittedOperatorGroups without null
        // checks, so this fallback must come first.
        context ??= ExpressionCompletionContext.Default;
        prefix ??= string.Empty;

        _logger.Log(
            RSLogLevel.Debug,
            $"[ExprNext] START | " +
            $"ValueState={state.ValueState} " +
            $"Last={state.LastValueKind} " +
            $"Expected={state.ExpectedValueKind} " +
            $"AllowedOps={state.AllowedOperatorGroups} " +
            $"Prefix='{prefix}' " +
            $"IsTypingIdentifier={isTypingIdentifier}");

        // Values are offered while the state waits for an operand, and also while an identifier is
        // being typed even if the state already counts as IN_VALUE_EXPRESSION.
        var showValues =
            state.ValueState ==
            ExpressionValueState.EXPECT_VALUE ||
            isTypingIdentifier;

        // Starts as an empty list, so the result never carries null Identifiers when no values are
        // shown.
        IReadOnlyList<ExpressionNextTokenItem> identifiers = [];

        if (showValues)
        {
            // An expected enum replaces the ordinary identifier list entirely; only members of the
            // enum named before the last operator are offered.
            if (state.ExpectedValueKind == ExpressionValueKind.ENUM)
            {
                identifiers =
                    BuildEnumMemberSuggestions(
                        context,
                        prefix,
                        tokens)
                    .ToList();

                _logger.Log(
                    RSLogLevel.Debug,
                    "[ExprNext] Enum values OUT = " +
                    string.Join(
                        ", ",
                        identifiers.Select(i => i.Label)));
            }
            else
            {
                IEnumerable<ExpressionIdentifier> identifierItems =
                    context.Identifiers.Values;

                // UNKNOWN means no constraint. Any other kind keeps only matching identifiers; for
                // example, an expected NUMERIC hides STRING identifiers.
                if (
                    state.ExpectedValueKind !=
                    ExpressionValueKind.UNKNOWN)
                {
                    identifierItems =
                        identifierItems.Where(x =>
                            x.ValueKind ==
                            state.ExpectedValueKind);
                }

                // A whitespace-only prefix counts as no prefix, so every candidate is kept.
                if (!string.IsNullOrWhiteSpace(prefix))
                {
                    identifierItems =
                        identifierItems.Where(x =>
                            x.Name.StartsWith(
                                prefix,
                                StringComparison.OrdinalIgnoreCase));
                }

                identifiers =
                    identifierItems
                        .Select(x => new ExpressionNextTokenItem
                        {
                            Label = x.Name,
                            InsertText = x.Name,
                            Description = x.Description,
                            Kind = ExpressionNextTokenItemKind.IDENTIFIER
                        })
                        .ToList();
            }
        }

        var operatorItems =
            new List<ExpressionNextTokenItem>();

        // Operators are offered only after a completed value. In EXPECT_VALUE the operator list
        // stays empty.
        if (
            state.ValueState ==
            ExpressionValueState.IN_VALUE_EXPRESSION)
        {
            // Flag intersection: a group must be allowed by both the state and the context. For
            // example, ARITHMETIC|RELATIONAL from the state and RELATIONAL|EQUALITY from the
            // context leave only RELATIONAL.
            var effectiveOperatorGroups =
                state.AllowedOperatorGroups &
                context.PermittedOperatorGroups;

            // Distinct by ordinal token text means a token registered under more than one group is
            // listed once.
            IEnumerable<string> operatorTokens =
                _operatorRegistry
                    .GetValueOperators(
                        ExpressionOperatorGroup.ALL)
                    .Where(op =>
                        effectiveOperatorGroups.HasFlag(op.Group))
                    .Select(op => op.Token)
                    .Distinct(
                        StringComparer.Ordinal);

            if (!string.IsNullOrWhiteSpace(prefix))
            {
                operatorTokens =
                    operatorTokens.Where(op =>
                        op.StartsWith(
                            prefix,
                            StringComparison.OrdinalIgnoreCase));
            }

            operatorItems =
                operatorTokens
                    .Select(op => new ExpressionNextTokenItem
                    {
                        Label = op,
                        InsertText = op,
                        Description = null,
                        Kind =
                            ExpressionNextTokenItemKind.OPERATOR
                    })
                    .ToList();
        }

        var structuralItems =
            new List<ExpressionNextTokenItem>();

        // A null StructuralTokens collection yields an empty list rather than null.
        if (state.StructuralTokens != null)
        {
            IEnumerable<ExpressionStructuralToken> structuralTokens =
                state.StructuralTokens;

            if (!string.IsNullOrWhiteSpace(prefix))
            {
                structuralTokens =
                    structuralTokens.Where(t =>
                        t.Token.StartsWith(
                            prefix,
                            StringComparison.OrdinalIgnoreCase));
            }

            structuralItems =
                structuralTokens
                    .Select(t => new ExpressionNextTokenItem
                    {
                        Label = t.Token,
                        InsertText = t.Token,
                        Description = null,
                        Kind =
                            ExpressionNextTokenItemKind.STRUCTURAL
                    })
                    .ToList();
        }

        // All three lists are non-null here: identifiers starts as [], and the other two are
        // initialised as new lists.
        return new ExpressionNextTokenResult
        {
            Identifiers = identifiers,
            Operators = operatorItems,
            StructuralTokens = structuralItems
        };
    }

    /// <summary>
    /// This is a lazy iterator, so it runs only when the caller's ToList enumerates it. It yields
    /// nothing if tokens or identifiers are null, no identifier precedes an operator, the name is
    /// unknown or not ENUM, or AllowedValues is null.
    /// </summary>
    private static IEnumerable<ExpressionNextTokenItem>
        BuildEnumMemberSuggestions(
            ExpressionCompletionContext context,
            string prefix,
            IReadOnlyList<ExpressionToken> tokens)
    {
        if (tokens == null)
        {
            yield break;
        }

        if (context?.Identifiers == null)
        {
            yield break;
        }

        // For tokens [IDENTIFIER "Side", VALUE_OPERATOR "=="], this returns "Side". The identifier
        // comes from the left of the operator, not from the token under the cursor.
        var leftIdentifier =
            GetLeftIdentifier(tokens);

        if (leftIdentifier == null)
        {
            yield break;
        }

        // The lookup uses the Identifiers dictionary's own key comparer, so case sensitivity
        // depends on how that dictionary was built.
        if (!context.Identifiers.TryGetValue(
                leftIdentifier,
                out var identifier))
        {
            yield break;
        }

        if (
            identifier.ValueKind !=
            ExpressionValueKind.ENUM)
        {
            yield break;
        }

        if (identifier.AllowedValues == null)
        {
            yield break;
        }

        // The label shows the bare member while the insert text is qualified. For identifier
        // "Side" with allowed value "Buy", the label is "Buy" and the insert text is "Side.Buy".
        foreach (var value in identifier.AllowedValues)
        {
            if (
                string.IsNullOrWhiteSpace(prefix) ||
                value.StartsWith(
                    prefix,
                    StringComparison.OrdinalIgnoreCase))
            {
                yield return new ExpressionNextTokenItem
                {
                    Label = value,
                    InsertText = $"{identifier.Name}.{value}",
                    Description = identifier.Description,
                    Kind =
                        ExpressionNextTokenItemKind.IDENTIFIER
                };
            }
        }
    }

    /// <summary>
    /// Scans from the end, so the most recent operator wins. For [A, ==, B, AND, C, ==], this
    /// returns "C". The index &gt; 0 check keeps an operator in first position from reading before
    /// the list. The result is null when no operator directly follows an identifier.
    /// </summary>
    private static string? GetLeftIdentifier(
        IReadOnlyList<ExpressionToken> tokens)
    {
        for (
            var index = tokens.Count - 1;
            index >= 0;
            index--)
        {
            if (
                tokens[index].Kind ==
                    ExpressionTokenKind.VALUE_OPERATOR &&
                index > 0 &&
                tokens[index - 1].Kind ==
                    ExpressionTokenKind.IDENTIFIER)
            {
                return tokens[index - 1].Text;
            }
        }

        return null;
    }

    /// <summary>
    /// Type.GetField with no binding flags finds public fields only. Falls back to int.MaxValue
    /// when the field or its FieldPrecedenceAttribute is absent.
    /// </summary>
    private static int GetFieldPrecedence(
        Type enumType,
        string name)
    {
        var field = enumType.GetField(name);

        if (field == null)
        {
            return int.MaxValue;
        }

        return field
            .GetCustomAttribute<FieldPrecedenceAttribute>()
            ?.Precedence
            ?? int.MaxValue;
    }
}
