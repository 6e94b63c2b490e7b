/*
 * Derives completion state by replaying a tokenized expression left to right through a mutable
 * ExpressionRuntimeState. Resolve hands each token to a fixed chain of processors; the first that
 * returns true consumes it. A token that no processor accepts is logged and leaves the state
 * unchanged. BuildFinalState then converts the flags into an ExpressionState: whether a value or
 * an operator comes next, which value kind is expected, which operator groups the context policy
 * allows, and whether "(" or ")" may follow. Operators are indexed by token text once, in the
 * constructor.
 */
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Scratch state for a single Resolve call. It is created fresh per call and discarded after
/// BuildFinalState reads it.
/// </summary>
internal sealed class ExpressionRuntimeState
{
    /// <summary>
    /// The kind of the value built so far. A comparison or logical step sets it to BOOLEAN, and a
    /// later right operand may overwrite it.
    /// </summary>
    public ExpressionValueKind LastValueKind;
    /// <summary>
    /// A constraint on the next operand, where UNKNOWN means any kind. Every processor that accepts
    /// a value resets it to UNKNOWN.
    /// </summary>
    public ExpressionValueKind ExpectedValueKind;

    /// <summary>
    /// True after an operator, logical keyword or "(" until a value is consumed. It alone decides
    /// EXPECT_VALUE in the final state.
    /// </summary>
    public bool ExpectingValue;
    /// <summary>
    /// Set by relational and equality operators. It is cleared by logical steps and by a string
    /// right operand, but not by numbers or identifiers.
    /// </summary>
    public bool ParsingComparisonRhs;

    /// <summary>
    /// Counts open parentheses and is clamped so it never goes below zero.
    /// </summary>
    public int ParenDepth;
}

/// <summary>
/// Immutable result that GetNext reads to decide which suggestion lists to fill.
/// </summary>
public sealed class ExpressionState
{
    public ExpressionValueState ValueState { get; init; }

    public ExpressionValueKind LastValueKind { get; init; }

    public ExpressionValueKind ExpectedValueKind { get; init; }

    public ExpressionOperatorGroup AllowedOperatorGroups { get; init; }

    public IReadOnlyCollection<ExpressionStructuralToken>
        StructuralTokens
    { get; init; }
}

public sealed class ExpressionStateResolver : IExpressionStateResolver
{
    private readonly IRSLogger _logger;
    /// <summary>
    /// Keyed by token text with the default ordinal, case-sensitive comparer. A later operator with
    /// the same token overwrites an earlier one, so only the last registered group counts.
    /// </summary>
    private readonly Dictionary<string, ExpressionValueOperator> _operators;

    public ExpressionStateResolver(
        IRSLogger logger,
        IExpressionOperatorRegistry operatorRegistry)
    {
        _logger = logger
                  ?? throw new ArgumentNullException(nameof(logger));

        if (operatorRegistry == null)
        {
            throw new ArgumentNullException(nameof(operatorRegistry));
        }

        _operators = new Dictionary<string, ExpressionValueOperator>();

        foreach (var op in operatorRegistry
                     .GetValueOperators(ExpressionOperatorGroup.ALL))
        {
            _operators[op.Token] = op;

            _logger.Log(
                RSLogLevel.Debug,
                $"[ExprState][Init] Operator registered " +
                $"Token='{op.Token}' " +
                $"Group={op.Group}");
        }
    }

    /// <summary>
    /// cursorIndex is used only to leave an identifier still being typed unresolved, so its
    /// completion stays open.
    /// </summary>
    public ExpressionState Resolve(
        IReadOnlyList<ExpressionToken> tokens,
        ExpressionCompletionContext context,
        int cursorIndex)
    {
        _logger.Log(
            RSLogLevel.Debug,
            $"[ExprState][Resolve] START | Tokens={tokens?.Count ?? 0} CursorIndex={cursorIndex}");

        context ??= ExpressionCompletionContext.Default;

        // A null or empty token list short-circuits to a fixed state that expects any value and
        // offers only "(".
        if (tokens == null || tokens.Count == 0)
        {
            return BuildEmptyState();
        }

        var state = new ExpressionRuntimeState();

        // Order matters. Logical keywords go before ProcessIdentifier because AND and OR arrive as
        // IDENTIFIER tokens. ProcessOperator comes last and matches on text regardless of token
        // kind.
        foreach (var token in tokens)
        {
            LogToken(token, state);
            if (ProcessLogicalKeyword(token, state)) continue;
            if (ProcessStructural(token, state)) continue;
            if (ProcessDot(token, state)) continue;
            if (ProcessIdentifier(token, state, context, cursorIndex)) continue;
            if (ProcessNumeric(token, state, cursorIndex)) continue;
            if (ProcessString(token, state, cursorIndex)) continue;
            if (ProcessOperator(token, state)) continue;

            _logger.Log(RSLogLevel.Debug,
                $"[ExprState][Resolve] Token '{token.Text}' was not consumed by any processor.");
        }

        // Trace for a numeric identifier, a RELATIONAL operator and a number. The identifier sets
        // Last=NUMERIC. The operator sets Expected=NUMERIC, ParsingComparisonRhs and Last=BOOLEAN.
        // The number sets Last=NUMERIC, and the comparison flag stays set. At depth 0 the final
        // groups are LOGICAL|EQUALITY masked by policy.
        return BuildFinalState(state, context);
    }

    private ExpressionState BuildEmptyState()
    {
        _logger.Log(
            RSLogLevel.Debug,
            "[ExprState][BuildEmptyState] Empty expression → ExpectValue");

        // No operators are allowed yet because there is no left operand; "(" is the only
        // structural start.
        return new ExpressionState
        {
            ValueState = ExpressionValueState.EXPECT_VALUE,
            LastValueKind = ExpressionValueKind.UNKNOWN,
            ExpectedValueKind = ExpressionValueKind.UNKNOWN,
            AllowedOperatorGroups = ExpressionOperatorGroup.NONE,
            StructuralTokens = new[]
            {
                new ExpressionStructuralToken
                {
                    Token = "("
                }
            }
        };
    }

    private ExpressionState BuildFinalState(
        ExpressionRuntimeState state,
        ExpressionCompletionContext context)
    {
        // Only ExpectingValue decides the value state; everything that is not waiting for an
        // operand counts as in-expression.
        var valueState =
            state.ExpectingValue
                ? ExpressionValueState.EXPECT_VALUE
                : ExpressionValueState.IN_VALUE_EXPRESSION;

        var allowedOperators =
            ComputeAllowedOperatorGroups(
                context.PermittedOperatorGroups,
                state);

        _logger.Log(
            RSLogLevel.Debug,
            $"[ExprState][FINAL] " +
            $"ValueState={valueState} " +
            $"Last={state.LastValueKind} " +
            $"Expected={state.ExpectedValueKind} " +
            $"ParsingComparisonRhs={state.ParsingComparisonRhs} " +
            $"Allowed={allowedOperators}");

        var structuralTokens = new List<ExpressionStructuralToken>();

        // "(" is offered only when an operand is awaited whose kind a group can produce. After an
        // enum dot or a STRING-typed comparison, it is not offered.
        if (
            valueState == ExpressionValueState.EXPECT_VALUE &&
            CanStartSubExpression(state.ExpectedValueKind))
        {
            structuralTokens.Add(
                new ExpressionStructuralToken
                {
                    Token = "("
                });
        }

        // ")" needs an open group and a completed value, so it is not suggested directly after "("
        // or after an operator.
        if (
            state.ParenDepth > 0 &&
            valueState ==
            ExpressionValueState.IN_VALUE_EXPRESSION)
        {
            structuralTokens.Add(
                new ExpressionStructuralToken
                {
                    Token = ")"
                });
        }

        return new ExpressionState
        {
            ValueState = valueState,
            LastValueKind = state.LastValueKind,
            ExpectedValueKind = state.ExpectedValueKind,
            AllowedOperatorGroups = allowedOperators,
            StructuralTokens = structuralTokens
        };
    }

    /// <summary>
    /// The value kinds a parenthesised sub-expression is treated as able to produce.
    /// </summary>
    private static bool CanStartSubExpression(
        ExpressionValueKind kind)
    {
        return
            kind == ExpressionValueKind.UNKNOWN ||
            kind == ExpressionValueKind.NUMERIC ||
            kind == ExpressionValueKind.BOOLEAN;
    }

    #region Token
    private void LogToken(ExpressionToken token, ExpressionRuntimeState state)
    {
        _logger.Log(
            RSLogLevel.Debug,
            $"[ExprState][Token] '{token.Text}' Kind={token.Kind} | " +
            $"Last={state.LastValueKind} " +
            $"Expected={state.ExpectedValueKind} " +
            $"ExpectingValue={state.ExpectingValue} " +
            $"ParsingComparisonRhs={state.ParsingComparisonRhs}");
    }
    #endregion

    #region Logical
    /// <summary>
    /// AND or OR ends any comparison and leaves a boolean left side. The next operand may be of any
    /// kind.
    /// </summary>
    private bool ProcessLogicalKeyword(ExpressionToken token, ExpressionRuntimeState state)
    {
        if (!IsLogicalKeyword(token))
        {
            return false;
        }

        state.ExpectedValueKind = ExpressionValueKind.UNKNOWN;
        state.ExpectingValue = true;
        state.LastValueKind = ExpressionValueKind.BOOLEAN;
        state.ParsingComparisonRhs = false;

        return true;
    }
    #endregion

    #region Structural
    /// <summary>
    /// "(" drops any pending kind constraint, so the group starts as if from empty input. ")" only
    /// decrements the depth and keeps the kinds set inside the group. Any other structural text
    /// falls through to the later processors.
    /// </summary>
    private bool ProcessStructural(ExpressionToken token, ExpressionRuntimeState state)
    {
        if (token.Kind != ExpressionTokenKind.STRUCTURAL)
        {
            return false;
        }

        if (token.Text == "(")
        {
            state.ParenDepth++;

            state.ExpectingValue = true;
            state.ExpectedValueKind = ExpressionValueKind.UNKNOWN;
            state.LastValueKind = ExpressionValueKind.UNKNOWN;

            return true;
        }

        if (token.Text == ")")
        {
            state.ParenDepth = Math.Max(0, state.ParenDepth - 1);

            return true;
        }

        return false;
    }
    #endregion

    #region Identifier
    /// <summary>
    /// The path splits on whether an operand is pending. Otherwise only the very first identifier
    /// is accepted, as the left-hand value.
    /// </summary>
    private bool ProcessIdentifier(ExpressionToken token, ExpressionRuntimeState state,
        ExpressionCompletionContext context, int cursorIndex)
    {
        if (token.Kind != ExpressionTokenKind.IDENTIFIER)
        {
            return false;
        }

        if (state.ExpectingValue)
        {
            // The token under the cursor is consumed without changes, so the state keeps expecting
            // a value and GetNext can still list candidates.
            if (IsCursorInsideToken(token, cursorIndex))
            {
                return true;
            }

            var valueKind = ResolveIdentifierKind(token, context);

            // The pair Expected=ENUM and Last=ENUM arises only from ProcessDot, so this is the
            // member after "Side.". It is accepted without a lookup and completes an enum value.
            if (
                state.ExpectedValueKind == ExpressionValueKind.ENUM &&
                state.LastValueKind == ExpressionValueKind.ENUM)
            {
                state.ExpectedValueKind =
                    ExpressionValueKind.UNKNOWN;

                state.ExpectingValue = false;

                state.LastValueKind =
                    ExpressionValueKind.ENUM;

                return true;
            }

            // An unknown name is not consumed here. It may still be taken by ProcessOperator if
            // its text is a registered operator token.
            if (valueKind == ExpressionValueKind.UNKNOWN)
            {
                return false;
            }

            // A kind mismatch, such as a STRING identifier where NUMERIC is expected, leaves the
            // operand pending.
            if (
                state.ExpectedValueKind !=
                    ExpressionValueKind.UNKNOWN &&
                state.ExpectedValueKind !=
                    valueKind)
            {
                return false;
            }

            // ParsingComparisonRhs is not cleared here. After an equality with an identifier on
            // the right, LastValueKind becomes that identifier's kind while the comparison flag
            // stays set.
            state.ExpectedValueKind =
                ExpressionValueKind.UNKNOWN;

            state.ExpectingValue = false;
            state.LastValueKind = valueKind;

            return true;
        }

        // The first identifier of an expression (no value pending, no kind yet) only sets the
        // left-hand kind. While the cursor is inside it, it is still being typed, and a value is
        // expected as for empty input.
        if (
            state.LastValueKind ==
                ExpressionValueKind.UNKNOWN)
        {
            if (IsCursorInsideToken(token, cursorIndex))
            {
                state.ExpectingValue = true;

                return true;
            }

            var initialKind = ResolveIdentifierKind(token, context);

            if (initialKind == ExpressionValueKind.UNKNOWN)
            {
                return false;
            }

            state.LastValueKind = initialKind;

            return true;
        }

        // A second identifier after a completed value, as in "A B", is not consumed by this
        // processor.
        return false;
    }
    #endregion

    #region Numeric
    private bool ProcessNumeric(ExpressionToken token, ExpressionRuntimeState state, int cursorIndex)
    {
        if (token.Kind != ExpressionTokenKind.NUMERIC_LITERAL)
        {
            return false;
        }

        // A number is rejected only when another kind is expected. It leaves ParsingComparisonRhs
        // as it was.
        if (
            state.ExpectedValueKind !=
                ExpressionValueKind.UNKNOWN &&
            state.ExpectedValueKind !=
                ExpressionValueKind.NUMERIC)
        {
            return false;
        }

        state.ExpectedValueKind =
            ExpressionValueKind.UNKNOWN;

        state.ExpectingValue = false;
        state.LastValueKind = ExpressionValueKind.NUMERIC;

        return true;
    }
    #endregion

    #region String
    /// <summary>
    /// On a comparison right side, the result becomes BOOLEAN and the flag is cleared. For a STRING
    /// identifier followed by "==" and a string, the final state has Last=BOOLEAN with no
    /// comparison pending, so LOGICAL operators are offered.
    /// </summary>
    private bool ProcessString(ExpressionToken token, ExpressionRuntimeState state, int cursorIndex)
    {
        if (token.Kind != ExpressionTokenKind.STRING_LITERAL)
        {
            return false;
        }

        if (
            state.ExpectedValueKind !=
                ExpressionValueKind.UNKNOWN &&
            state.ExpectedValueKind !=
                ExpressionValueKind.STRING)
        {
            return false;
        }

        state.ExpectedValueKind =
            ExpressionValueKind.UNKNOWN;

        state.ExpectingValue = false;

        if (state.ParsingComparisonRhs)
        {
            state.LastValueKind =
                ExpressionValueKind.BOOLEAN;

            state.ParsingComparisonRhs = false;
        }
        else
        {
            state.LastValueKind =
                ExpressionValueKind.STRING;
        }

        return true;
    }
    #endregion

    #region Dot
    /// <summary>
    /// A dot counts only after an enum value. It sets an ENUM expectation while LastValueKind stays
    /// ENUM, which both ProcessIdentifier and GetNext's enum path rely on.
    /// </summary>
    private bool ProcessDot(ExpressionToken token,
        ExpressionRuntimeState state)
    {
        if (token.Kind != ExpressionTokenKind.DOT)
        {
            return false;
        }

        if (
            state.LastValueKind !=
            ExpressionValueKind.ENUM)
        {
            return false;
        }

        state.ExpectingValue = true;

        state.ExpectedValueKind =
            ExpressionValueKind.ENUM;

        return true;
    }
    #endregion

    #region operator
    /// <summary>
    /// An operator is accepted only directly after a completed value. With an operand pending, a
    /// second operator in a row is not consumed.
    /// </summary>
    private bool ProcessOperator(ExpressionToken token, ExpressionRuntimeState state)
    {
        if (!_operators.TryGetValue(token.Text, out var op))
        {
            return false;
        }

        if (
            state.ExpectingValue ||
            state.ExpectedValueKind !=
                ExpressionValueKind.UNKNOWN)
        {
            return false;
        }

        switch (op.Group)
        {
            // Arithmetic needs a numeric (or unresolved) left side and a numeric right-hand side,
            // and yields a number.
            case ExpressionOperatorGroup.ARITHMETIC:
                if (
                    state.LastValueKind ==
                        ExpressionValueKind.BOOLEAN ||
                    state.LastValueKind ==
                        ExpressionValueKind.STRING ||
                    state.LastValueKind ==
                        ExpressionValueKind.ENUM)
                {
                    return false;
                }

                state.ExpectedValueKind =
                    ExpressionValueKind.NUMERIC;

                state.ExpectingValue = true;
                // The result is already NUMERIC before the right operand, so a later relational or
                // equality step sees a numeric left side.
                state.LastValueKind =
                    ExpressionValueKind.NUMERIC;

                return true;

            // This rejects the same left kinds as arithmetic, so only NUMERIC or UNKNOWN pass.
            // With an UNKNOWN left side, the right operand is unconstrained.
            case ExpressionOperatorGroup.RELATIONAL:
                if (
                    state.LastValueKind ==
                        ExpressionValueKind.BOOLEAN ||
                    state.LastValueKind ==
                        ExpressionValueKind.STRING ||
                    state.LastValueKind ==
                        ExpressionValueKind.ENUM)
                {
                    return false;
                }

                state.ExpectedValueKind =
                    state.LastValueKind;

                state.ExpectingValue = true;

                state.ParsingComparisonRhs = true;
                state.LastValueKind =
                    ExpressionValueKind.BOOLEAN;

                return true;


            // The right operand must match the left kind; for example, a STRING left side makes a
            // STRING the only accepted literal.
            case ExpressionOperatorGroup.EQUALITY:
                if (
                    state.LastValueKind ==
                    ExpressionValueKind.UNKNOWN)
                {
                    return false;
                }

                state.ExpectedValueKind = state.LastValueKind;
                state.ExpectingValue = true;

                state.ParsingComparisonRhs = true;
                state.LastValueKind = ExpressionValueKind.BOOLEAN;

                return true;


            // This handles logical operators registered as operator tokens, as distinct from the
            // AND and OR keywords handled earlier. An open comparison right side also counts as a
            // boolean left side.
            case ExpressionOperatorGroup.LOGICAL:
                var logicalLhsValid =
                    state.LastValueKind ==
                        ExpressionValueKind.BOOLEAN ||
                    state.ParsingComparisonRhs;

                if (!logicalLhsValid)
                {
                    return false;
                }

                state.ExpectedValueKind =
                    ExpressionValueKind.UNKNOWN;
                state.ExpectingValue = true;

                state.LastValueKind =
                    ExpressionValueKind.BOOLEAN;

                state.ParsingComparisonRhs = false;

                return true;
        }

        // Groups not listed in the switch, including NONE or combined flags, leave the token
        // unconsumed.
        return false;
    }
    #endregion

    /// <summary>
    /// Matching ignores case, so "and" and "Or" also count as logical keywords.
    /// </summary>
    private static bool IsLogicalKeyword(ExpressionToken token)
    {
        return
            token.Kind == ExpressionTokenKind.IDENTIFIER &&
            (string.Equals(
                 token.Text,
                 "AND",
                 StringComparison.OrdinalIgnoreCase) ||
             string.Equals(
                 token.Text,
                 "OR",
                 StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Both bounds are strict. With StartIndex 4 and EndIndex 9, cursor positions 5 to 8 are
    /// inside, while 4 and 9 are not.
    /// </summary>
    private static bool IsCursorInsideToken(
        ExpressionToken token,
        int cursorIndex)
    {
        return
            cursorIndex > token.StartIndex &&
            cursorIndex < token.EndIndex;
    }

    private static ExpressionValueKind ResolveIdentifierKind(
        ExpressionToken token,
        ExpressionCompletionContext context)
    {
        // An unregistered name yields UNKNOWN, which callers treat as not consumable.
        if (!context.Identifiers.TryGetValue(
                token.Text,
                out var identifier))
        {
            return ExpressionValueKind.UNKNOWN;
        }

        return identifier.ValueKind;
    }

    /// <summary>
    /// policy masks every branch. A pending kind constraint means an operand is still required, so
    /// no operators are allowed.
    /// </summary>
    private static ExpressionOperatorGroup
        ComputeAllowedOperatorGroups(
            ExpressionOperatorGroup policy,
            ExpressionRuntimeState state)
    {
        if (state.ExpectedValueKind !=
            ExpressionValueKind.UNKNOWN)
        {
            return ExpressionOperatorGroup.NONE;
        }

        ExpressionOperatorGroup allowed;

        // In this branch LastValueKind is the right operand's kind. A numeric right side still
        // allows EQUALITY, and outside parentheses also LOGICAL. Other kinds allow LOGICAL only at
        // depth 0 and nothing inside a group.
        if (state.ParsingComparisonRhs)
        {
            allowed =
                state.LastValueKind switch
                {
                    ExpressionValueKind.NUMERIC =>
                        state.ParenDepth > 0
                            ? (policy & ExpressionOperatorGroup.EQUALITY)
                            : (policy &
                               (ExpressionOperatorGroup.LOGICAL |
                                ExpressionOperatorGroup.EQUALITY)),

                    ExpressionValueKind.STRING =>
                        state.ParenDepth == 0
                            ? (policy &
                               (ExpressionOperatorGroup.LOGICAL))
                            : ExpressionOperatorGroup.NONE,

                    ExpressionValueKind.BOOLEAN =>
                        state.ParenDepth == 0
                            ? (policy &
                               (ExpressionOperatorGroup.LOGICAL))
                            : ExpressionOperatorGroup.NONE,

                    ExpressionValueKind.ENUM =>
                        state.ParenDepth == 0
                            ? (policy &
                               (ExpressionOperatorGroup.LOGICAL))
                            : ExpressionOperatorGroup.NONE,

                    _ => ExpressionOperatorGroup.NONE
                };

            return allowed;
        }

        // Outside a comparison, the left kind decides. With policy ALL, NUMERIC allows
        // ARITHMETIC|RELATIONAL|EQUALITY, and UNKNOWN allows none.
        allowed =
            state.LastValueKind switch
            {
                ExpressionValueKind.NUMERIC =>
                    policy &
                    (ExpressionOperatorGroup.ARITHMETIC |
                     ExpressionOperatorGroup.RELATIONAL |
                     ExpressionOperatorGroup.EQUALITY),

                ExpressionValueKind.STRING =>
                    policy & ExpressionOperatorGroup.EQUALITY,

                ExpressionValueKind.BOOLEAN =>
                    policy & ExpressionOperatorGroup.LOGICAL,

                ExpressionValueKind.ENUM =>
                    policy & ExpressionOperatorGroup.EQUALITY,

                _ => ExpressionOperatorGroup.NONE
            };

        return allowed;
    }
}
