/*
 * Works out the value kind of an expression string for a schema binding and an owning YAML node,
 * without computing its value. Evaluate first asks the identifier resolver for every identifier
 * visible from the binding and owner, and turns that list into a name-to-kind map. It then parses
 * the text with the ANTLR-generated ExpressionLexer and ExpressionParser. A nested visitor walks
 * the tree, giving literals fixed kinds, looking identifiers up in the map and folding each
 * operator chain through the operator registry's descriptor table. Each call builds a fresh map,
 * lexer, parser and visitor, so no state is carried from one evaluation to the next.
 */
using System;
using System.Collections.Generic;
using Antlr4.Runtime;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.WhaleRider.Lang.Core
{
    /// <summary>
    /// Works out the value kind of an expression from identifier kinds and the operator table. Any
    /// failure gives UNKNOWN rather than an exception.
    /// </summary>
    public sealed class ExpressionTypeEvaluator
         : IExpressionTypeEvaluator
    {
        private const string LogPrefix =
          "[ExpressionTypeEvaluator]";

        /// <summary>
        /// The three dependencies are set once in the constructor and only read afterwards, so one
        /// instance can serve many Evaluate calls.
        /// </summary>
        private readonly IRSLogger _logger;
        private readonly IExpressionIdentifierResolver _identifierResolver;
        private readonly IExpressionOperatorRegistry _operatorRegistry;

        /// <summary>
        /// Each argument is checked for null here, which is why Evaluate and the visitor use the
        /// fields without further checks.
        /// </summary>
        public ExpressionTypeEvaluator(
            IRSLogger logger,
            IExpressionIdentifierResolver identifierResolver,
            IExpressionOperatorRegistry operatorRegistry)
        {
            _logger =
                logger
                ?? throw new ArgumentNullException(
                    nameof(logger));

            _identifierResolver =
                identifierResolver
                ?? throw new ArgumentNullException(
                    nameof(identifierResolver));

            _operatorRegistry =
                operatorRegistry
                ?? throw new ArgumentNullException(
                    nameof(operatorRegistry));
        }

        /// <summary>
        /// The resolver receives only the binding and owner node, not the expression text, so the
        /// map can hold identifiers the expression never mentions. Unused entries do no harm
        /// because lookups happen only for IDENTIFIER tokens in the tree.
        /// </summary>
        public ExpressionValueKind Evaluate(
            string expression,
            SchemaBinding binding,
            YamlNode semanticOwnerNode)
        {
            // Null-conditional access keeps this log line from throwing when binding, its schema
            // node or the owner node is null; a missing schema name is logged as NULL.
            _logger.Log(
                RSLogLevel.DEBUG,
                $"{LogPrefix} START | " +
                $"Expr='{expression}' | " +
                $"BindingSchema={binding?.SchemaNode?.Name ?? "NULL"} | " +
                $"OwnerVar={semanticOwnerNode?.Variant} " +
                $"OwnerRaw='{semanticOwnerNode?.RawText}'");

            // Blank input is treated as having no kind, and the identifier resolver is not called.
            if (string.IsNullOrWhiteSpace(expression))
            {
                _logger.Log(RSLogLevel.DEBUG, $"{LogPrefix} EXIT | Empty expression → None");
                return ExpressionValueKind.UNKNOWN;
            }

            // -----------------------------------------
            // Resolve identifiers
            // -----------------------------------------
            IReadOnlyCollection<ExpressionIdentifier> identifiers =
                _identifierResolver.Resolve(
                    binding,
                    semanticOwnerNode);

            // The map uses the default ordinal, case-sensitive comparer. For example, resolved
            // entries [Speed: NUMERIC, Speed: STRING] leave Speed mapped to STRING.
            Dictionary<string, ExpressionValueKind> identifierMap =
                new Dictionary<string, ExpressionValueKind>();

            // Entries with no name are skipped. If a name repeats, the later entry overwrites the
            // earlier one, so the last kind wins.
            foreach (ExpressionIdentifier identifier in identifiers)
            {
                // The null-conditional also skips null entries in the resolved collection, so
                // neither a null entry nor a blank name reaches the dictionary indexer.
                if (string.IsNullOrWhiteSpace(identifier?.Name))
                {
                    continue;
                }

                identifierMap[identifier.Name] =
                    identifier.ValueKind;

                _logger.Log(
                    RSLogLevel.DEBUG,
                    $"{LogPrefix} IDENTIFIER | " +
                    $"Name={identifier.Name} " +
                    $"Kind={identifier.ValueKind}");
            }

            // -----------------------------------------
            // Parse expression
            // -----------------------------------------
            try
            {
                _logger.Log(RSLogLevel.DEBUG, $"{LogPrefix} PARSE START");

                AntlrInputStream inputStream =
                    new AntlrInputStream(expression);
                ExpressionLexer lexer =
                    new ExpressionLexer(inputStream);
                // Removing the lexer's default console listener before adding the strict one means
                // lexer errors are reported only through that listener.
                lexer.RemoveErrorListeners();
                lexer.AddErrorListener(new StrictLexerErrorListener());
                CommonTokenStream tokenStream =
                    new CommonTokenStream(lexer);

                ExpressionParser parser =
                    new ExpressionParser(tokenStream);

                // A lexer error throws through the strict listener, and a parse error aborts
                // through the bail strategy; either gives UNKNOWN.
                parser.RemoveErrorListeners();
                // BailErrorStrategy makes no recovery attempt: the first syntax error cancels the
                // parse, so a partial or repaired tree never reaches the visitor.
                parser.ErrorHandler = new BailErrorStrategy();

                // Parsing starts at the expression rule, whose node the visitor handles in
                // VisitExpression.
                ExpressionParser.ExpressionContext tree =
                    parser.expression();

                _logger.Log(RSLogLevel.DEBUG, $"{LogPrefix} PARSE OK | Tree=" + tree.GetType().Name);

                // A new visitor per call holds this call's identifier map and the shared registry.
                ExpressionTypeVisitor visitor =
                    new ExpressionTypeVisitor(
                        _logger,
                        identifierMap,
                        _operatorRegistry);

                // Visit dispatches on the node's context type to the matching override below, and
                // the kind flows back up as each override returns.
                ExpressionValueKind result =
                    visitor.Visit(tree);

                _logger.Log(
                    RSLogLevel.DEBUG,
                    $"{LogPrefix} EXIT | Result={result}");

                return result;
            }
            catch (ParseCanceledException)
            {
                // Only ParseCanceledException is handled here; it is what the bail strategy raises
                // on a syntax error.
                _logger.Log(RSLogLevel.DEBUG, $"{LogPrefix} PARSE FAILED | BailErrorStrategy triggered");

                return ExpressionValueKind.UNKNOWN;
            }
        }

        /// <summary>
        /// Walks the parse tree bottom-up. UNKNOWN from any subexpression carries up to the root.
        /// </summary>
        private sealed class ExpressionTypeVisitor
            : ExpressionBaseVisitor<ExpressionValueKind>
        {
            private const string VisitorPrefix =
                "[ExpressionTypeVisitor]";

            private readonly IRSLogger _logger;
            private readonly IReadOnlyDictionary<string, ExpressionValueKind> _identifiers;
            private readonly IExpressionOperatorRegistry _registry;

            /// <summary>
            /// No null checks here: the only caller is Evaluate, which passes its already-checked
            /// fields and a freshly built map.
            /// </summary>
            public ExpressionTypeVisitor(
                IRSLogger logger,
                IReadOnlyDictionary<string, ExpressionValueKind> identifiers,
                IExpressionOperatorRegistry registry)
            {
                _logger = logger;
                _identifiers = identifiers;
                _registry = registry;
            }

            /// <summary>
            /// Identifier lookup is case-sensitive through the dictionary's default comparer. A
            /// name that was not resolved gives UNKNOWN.
            /// </summary>
            public override ExpressionValueKind VisitIdentifierExpr(
                ExpressionParser.IdentifierExprContext ctx)
            {
                // The lookup key is the raw token text, so Speed and speed are different names.
                string name = ctx.IDENTIFIER().GetText();

                ExpressionValueKind result =
                    _identifiers.TryGetValue(
                        name,
                        out ExpressionValueKind kind)
                        ? kind
                        : ExpressionValueKind.UNKNOWN;

                _logger.Log(
                    RSLogLevel.DEBUG,
                    $"{VisitorPrefix} IDENTIFIER | " +
                    $"Name={name} → {result}");

                return result;
            }

            /// <summary>
            /// Every number literal is NUMERIC whatever its text, so 3, 3.5 and 0 all give NUMERIC.
            /// </summary>
            public override ExpressionValueKind VisitNumberExpr(
                ExpressionParser.NumberExprContext ctx)
            {
                _logger.Log(RSLogLevel.DEBUG, "[ExpressionTypeVisitor] NUMBER | Text=" + ctx.GetText() + " → Numeric");

                return ExpressionValueKind.NUMERIC;
            }

            /// <summary>
            /// Every string literal is STRING, including an empty one.
            /// </summary>
            public override ExpressionValueKind VisitStringExpr(
                ExpressionParser.StringExprContext ctx)
            {
                _logger.Log(RSLogLevel.DEBUG, "[ExpressionTypeVisitor] STRING | Text=" + ctx.GetText() + " → STRING");

                return ExpressionValueKind.STRING;
            }

            /// <summary>
            /// Parentheses change grouping but not kind: with a NUMERIC, (a) is NUMERIC, and ((a))
            /// recurses the same way.
            /// </summary>
            public override ExpressionValueKind VisitParenExpr(
                ExpressionParser.ParenExprContext ctx)
            {
                _logger.Log(RSLogLevel.DEBUG, $"{VisitorPrefix} PAREN START");

                ExpressionValueKind result =
                    Visit(ctx.orExpr());

                _logger.Log(RSLogLevel.DEBUG, $"{VisitorPrefix} PAREN END → {result}");

                return result;
            }

            public override ExpressionValueKind VisitUnaryOp(
                ExpressionParser.UnaryOpContext ctx)
            {
                // The operand is visited before the operator is checked, so its log lines come
                // first and an operand that resolves to UNKNOWN ends the method before the
                // operator matters.
                ExpressionValueKind operand =
                    Visit(ctx.unaryExpr());

                // If neither ADD_OP nor SUB_OP is present, op stays null and the result is
                // UNKNOWN.
                string op =
                    ctx.ADD_OP() != null
                        ? "+"
                        : ctx.SUB_OP() != null
                            ? "-"
                            : null;

                _logger.Log(RSLogLevel.DEBUG, $"{VisitorPrefix} UNARY | Op={op} Operand={operand}");

                if (operand == ExpressionValueKind.UNKNOWN)
                {
                    return ExpressionValueKind.UNKNOWN;
                }

                // Unary plus passes the operand kind through unchecked, so +"x" stays STRING,
                // while unary minus accepts only NUMERIC.
                if (op == "+")
                {
                    return operand;
                }

                // Traced: -5 gives NUMERIC, -"x" gives UNKNOWN, and -y with y unresolved gives
                // UNKNOWN through the earlier check.
                if (op == "-")
                {
                    if (operand != ExpressionValueKind.NUMERIC)
                    {
                        return ExpressionValueKind.UNKNOWN;
                    }

                    return ExpressionValueKind.NUMERIC;
                }

                return ExpressionValueKind.UNKNOWN;
            }

            /// <summary>
            /// The alternative without a sign adds nothing, so it returns its primary expression's
            /// kind unchanged.
            /// </summary>
            public override ExpressionValueKind VisitUnaryPass(
                ExpressionParser.UnaryPassContext ctx)
            {
                return Visit(ctx.primaryExpr());
            }

            public override ExpressionValueKind VisitExpression(
                ExpressionParser.ExpressionContext ctx)
            {
                _logger.Log(RSLogLevel.DEBUG, "[ExpressionTypeVisitor] ROOT | Delegating expression → orExpr");

                // The root adds nothing of its own; the whole expression's kind is the kind of its
                // orExpr.
                return Visit(ctx.orExpr());
            }

            // ---------------------------
            // Binary folding
            // ---------------------------
            public override ExpressionValueKind VisitOrChain(ExpressionParser.OrChainContext ctx)
            {
                // OR and AND pass a fixed token, so the operator terminals are never read here.
                // The token text typed by the user does not matter, only the grammar rule that
                // matched.
                return FoldBinary(
                    ctx.andExpr(),
                    ctx.OR_OP(),
                    logicalFixedOp: "OR");
            }
            /// <summary>
            /// Like OR, every AND in the chain is looked up in the registry under the fixed token
            /// AND.
            /// </summary>
            public override ExpressionValueKind VisitAndChain(ExpressionParser.AndChainContext ctx)
            {
                return FoldBinary(
                    ctx.equalityExpr(),
                    ctx.AND_OP(),
                    logicalFixedOp: "AND");
            }
            /// <summary>
            /// Here the operator text comes from the tree as written, so the registry must hold a
            /// descriptor whose token matches that text.
            /// </summary>
            public override ExpressionValueKind VisitEqualityChain(
                ExpressionParser.EqualityChainContext ctx)
            {
                return FoldBinary(
                    ctx.relationalExpr(),
                    ctx.children);
            }

            /// <summary>
            /// Relational operators fold the same way as equality, reading each operator's text
            /// from the children list.
            /// </summary>
            public override ExpressionValueKind VisitRelationalChain(
                ExpressionParser.RelationalChainContext ctx)
            {
                return FoldBinary(
                    ctx.additiveExpr(),
                    ctx.children);
            }

            /// <summary>
            /// Because multiplicative expressions are nested inside additive ones by the grammar,
            /// in a + b * c the product b * c is folded to one kind before the addition is
            /// resolved.
            /// </summary>
            public override ExpressionValueKind VisitAddChain(
                ExpressionParser.AddChainContext ctx)
            {
                return FoldBinary(
                    ctx.multiplicativeExpr(),
                    ctx.children);
            }

            /// <summary>
            /// Multiplicative operands are unary expressions, so a sign is resolved before the
            /// product is looked up.
            /// </summary>
            public override ExpressionValueKind VisitMultChain(
                ExpressionParser.MultChainContext ctx)
            {
                return FoldBinary(
                    ctx.unaryExpr(),
                    ctx.children);
            }

            /// <summary>
            /// Expects ops to hold one fewer element than expressions, unless a fixed operator is
            /// given. The fold stops at the first UNKNOWN, so later operands are not visited.
            /// </summary>
            private ExpressionValueKind FoldBinary<TExpr>(
                IList<TExpr> expressions,
                IList<ITerminalNode> ops,
                string logicalFixedOp = null)
                where TExpr : IParseTree
            {
                // The fold is left-associative: a OR b OR c resolves as ResolveBinary(OR,
                // ResolveBinary(OR, a, b), c). A chain with a single operand never enters the loop
                // and returns that operand's kind.
                ExpressionValueKind current =
                    Visit(expressions[0]);

                for (int expressionIndex = 1;
                     expressionIndex < expressions.Count;
                     expressionIndex++)
                {
                    ExpressionValueKind right =
                        Visit(expressions[expressionIndex]);

                    // Determine operator text once
                    string op = logicalFixedOp ?? ops[expressionIndex - 1].GetText();

                    _logger.Log(
                        RSLogLevel.DEBUG,
                        $"{VisitorPrefix} BINARY | " +
                        $"Left={current} Op={op} Right={right}");

                    // The right operand is visited before this lookup, so a right-hand UNKNOWN
                    // reaches ResolveBinary and matches only if the registry lists UNKNOWN as an
                    // operand kind.
                    current = ResolveBinary(op, current, right);

                    _logger.Log(
                        RSLogLevel.DEBUG,
                        $"{VisitorPrefix} BINARY RESULT → {current}");

                    if (current == ExpressionValueKind.UNKNOWN)
                    {
                        return ExpressionValueKind.UNKNOWN;
                    }
                }

                return current;
            }
            /// <summary>
            /// Assumes children alternate operand, operator, operand, so the operator sits at every
            /// odd index. For example, in a + b - c the children are [a,+,b,-,c] and the operators
            /// are at 1 and 3. Any extra child in the rule would break this pairing.
            /// </summary>
            private ExpressionValueKind FoldBinary(
                IList<IParseTree> expressions,
                IList<IParseTree> children)
            {
                // The left-most operand seeds the result; a chain with only one child skips the
                // loop and returns it directly.
                ExpressionValueKind current =
                    Visit(expressions[0]);

                // exprIndex moves through the operand list at half the rate of i: for [a,+,b,-,c],
                // i is 1 then 3 while exprIndex is 1 then 2.
                int exprIndex = 1;

                for (int i = 1;
                     i < children.Count;
                     i += 2)
                {
                    string op =
                        children[i].GetText();

                    ExpressionValueKind right =
                        Visit(expressions[exprIndex++]);

                    _logger.Log(
                        RSLogLevel.DEBUG,
                        $"{VisitorPrefix} BINARY | " +
                        $"Left={current} Op={op} Right={right}");

                    // Same left-associative step as the other overload: the running kind becomes
                    // the left operand of the next operator.
                    current = ResolveBinary(op, current, right);

                    _logger.Log(
                        RSLogLevel.DEBUG,
                        $"{VisitorPrefix} BINARY RESULT → {current}");

                    // Returning at once leaves any operands further right unvisited and unlogged.
                    if (current == ExpressionValueKind.UNKNOWN)
                    {
                        return ExpressionValueKind.UNKNOWN;
                    }
                }

                return current;
            }

            /// <summary>
            /// Searches the descriptor table linearly, and the first descriptor whose token and
            /// both operand kinds match gives the result, so descriptor order decides between
            /// duplicates. There is no implicit conversion: NUMERIC + STRING yields a kind only if
            /// a descriptor for exactly that pair exists.
            /// </summary>
            private ExpressionValueKind ResolveBinary(
                string op,
                ExpressionValueKind left,
                ExpressionValueKind right)
            {
                // All four groups are requested, so the whole table is searched. Token matching
                // ignores case here, unlike ResolveBinaryResult.
                foreach (ExpressionValueOperator descriptor
                         in _registry.GetValueOperators(
                             ExpressionOperatorGroup.ARITHMETIC |
                             ExpressionOperatorGroup.RELATIONAL |
                             ExpressionOperatorGroup.LOGICAL |
                             ExpressionOperatorGroup.EQUALITY))
                {
                    if (!string.Equals(
                            descriptor.Token,
                            op,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Operand order matters: a descriptor for NUMERIC with STRING does not match
                    // STRING with NUMERIC.
                    if (descriptor.LeftOperand == left &&
                        descriptor.RightOperand == right)
                    {
                        _logger.Log(
                            RSLogLevel.DEBUG,
                            $"{VisitorPrefix} OP MATCH | " +
                            $"{left} {op} {right} → {descriptor.Result}");

                        return descriptor.Result;
                    }
                }

                _logger.Log(
                    RSLogLevel.DEBUG,
                    $"{VisitorPrefix} OP NO MATCH | " +
                    $"{left} {op} {right} → None");

                // No matching descriptor makes the pair invalid, and the calling fold then stops
                // with UNKNOWN.
                return ExpressionValueKind.UNKNOWN;
            }
        }
    }
}
