/*
 * Checks that names used in a value refer to identifiers the resolver knows, in the SEMANTIC pass.
 * For a schema node of value kind IDENTIFIER, the whole value is compared against the resolver's
 * list, ignoring case. An expression node is instead lexed token by token with ExpressionLexer.
 * Each identifier must be a known name, and an identifier right after a dot is checked as a member
 * of the enum named before the dot. The first problem found becomes an INVALID_REFERENCE
 * diagnostic; for expressions it marks only the offending token.
 */
using Antlr4.Runtime;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Lang.Core.Expression;
using SELDANOR.WhaleRider.Types;
using SELDANOR.WhaleRider.Types.Schema;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace SELDANOR.WhaleRider.Lang.Core
{
    public sealed class IdentifierValidationRule : IValidationRule
    {
        /// <summary>
        /// The token types that ExpressionLexer generates for identifiers and dots.
        /// </summary>
        private const int IdentifierTokenType = ExpressionLexer.IDENTIFIER;
        private const int DotTokenType = ExpressionLexer.DOT;

        private readonly IRSLogger _logger;
        /// <summary>
        /// Supplies the identifiers visible from a binding; both the IDENTIFIER path and the
        /// expression path ask it again on every call.
        /// </summary>
        private readonly IExpressionIdentifierResolver _identifierResolver;

        public IdentifierValidationRule(
            IRSLogger logger,
            IExpressionIdentifierResolver identifierResolver)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _identifierResolver = identifierResolver ?? throw new ArgumentNullException(nameof(identifierResolver));
        }

        public ValidationPass Pass => ValidationPass.SEMANTIC;

        public ValidationDiagnostic? Validate(SchemaBinding currentBinding, SchemaBinding documentBinding)
        {
            var documentSchemaNode = documentBinding?.SchemaNode;
            var currentSchemaNode = currentBinding?.SchemaNode;
            var currentYamlNode = currentBinding?.YamlNode;

            if (documentSchemaNode == null ||
                currentSchemaNode == null ||
                currentYamlNode == null)
            {
                _logger.Log(RSLogLevel.TRACE, "IdentifierValidation EXIT | Reason=InvalidBinding");
                return null;
            }

            if (!YamlNodeSemantics.IsScalarLike(currentYamlNode))
            {
                return null;
            }

            // A plain identifier field holds a single name, so no lexing is needed. The whole
            // scalar is compared with each resolved name ignoring case, so rsi matches RSI here,
            // while the expression path below compares case-sensitively.
            if (currentSchemaNode.ValueKind == SchemaValueKind.IDENTIFIER)
            {
                if (!YamlNodeSemantics.TryGetScalarValue(
                       currentYamlNode,
                       out var identifierName))
                {
                    return null;
                }

                if (string.IsNullOrWhiteSpace(identifierName))
                {
                    return null;
                }

                var resolvedIdentifiers = _identifierResolver
                    .Resolve(currentBinding, currentYamlNode);

                var matchFound = resolvedIdentifiers.Any(
                    x => string.Equals(
                        x.Name,
                        identifierName,
                        StringComparison.OrdinalIgnoreCase));

                if (matchFound)
                {
                    return null;
                }

                // The squiggle covers the full value, because the value is a single name.
                return ValidationDiagnosticFactory
                    .Create(
                        severity: ValidationSeverity.ERROR,
                        code: ValidationCode.INVALID_REFERENCE,
                        codeParams: ["Unknown identifier '" + identifierName + "'"],
                        issuePath: IssuePathBuilder.Build(currentBinding),
                        node: currentYamlNode,
                        range: YamlNodeSemantics
                                .GetValueRange(currentYamlNode),
                        squiggle : true);
            }

            if (!currentSchemaNode.IsExpression)
            {
                return null;
            }
                        
            if (!YamlNodeSemantics.TryGetScalarValue(
                   currentYamlNode,
                   out var raw))
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(raw))
            {
                return null;
            }

            _logger.Log(
                RSLogLevel.TRACE,
                "[IdentifierValidationRule] Validating identifiers | '" + raw + "'");

            // -------------------------------------------------
            // BUILD IDENTIFIER LOOKUP
            // -------------------------------------------------

            var resolved =
                _identifierResolver.Resolve(currentBinding, currentYamlNode);

            // The dictionary uses the default string comparer, so lookups are exact and
            // case-sensitive. Resolved names must be distinct, as ToDictionary throws on a
            // repeated key.
            var knownIdentifiers =
                resolved.ToDictionary(
                    x => x.Name,
                    x => x);

            // -------------------------------------------------
            // LEX EXPRESSION
            // -------------------------------------------------

            var input =
                new AntlrInputStream(raw);

            var lexer =
                new ExpressionLexer(input);

            // Removing the listeners stops ANTLR's default console listener from printing lexical
            // errors; this loop only reads whatever tokens the lexer produces.
            lexer.RemoveErrorListeners();

            // previousToken is the last token seen, of any type, and shows whether an identifier
            // directly follows a dot. leftIdentifier is the last identifier seen and is taken as
            // the enum name when a dot follows it.
            IToken? previousToken = null;

            string? leftIdentifier = null;

            while (true)
            {
                var token = lexer.NextToken();

                if (token.Type == TokenConstants.EOF)
                {
                    break;
                }

                if (token.Type == IdentifierTokenType)
                {
                    // ---------------------------------------------
                    // ENUM MEMBER
                    // ---------------------------------------------

                    if (previousToken != null &&
                        previousToken.Type == DotTokenType)
                    {
                        // Example: in Side.LONG, Side is checked first as a normal identifier and
                        // becomes leftIdentifier; after the dot, LONG is looked up as a member of
                        // Side. If Side's kind is not ENUM, or AllowedValues is set and lacks
                        // LONG, the diagnostic marks LONG. An enum name that is not in the
                        // dictionary skips the member check.
                        var enumName = leftIdentifier;
                        var memberName = token.Text;

                        if (enumName != null &&
                            knownIdentifiers.TryGetValue(
                                enumName,
                                out var enumIdentifier))
                        {
                            if (enumIdentifier.ValueKind !=
                                ExpressionValueKind.ENUM)
                            {
                                return CreateDiagnostic(
                                    message: $"'{enumName}' is not an enum type",
                                    token: token,
                                    currentYamlNode: currentYamlNode,
                                    currentBinding: currentBinding);
                            }

                            // A null AllowedValues accepts any member name.
                            if (enumIdentifier.AllowedValues != null &&
                                !enumIdentifier.AllowedValues.Contains(memberName))
                            {
                                _logger.Log(
                                    RSLogLevel.TRACE,
                                    $"[IdentifierValidationRule] " +
                                    $"Invalid enum member '{memberName}' " +
                                    $"for '{enumName}'");

                                return CreateDiagnostic(
                                    message: $"'{memberName}' is not " +
                                             $"a valid value for enum " +
                                             $"'{enumName}'",
                                    token: token,
                                    currentYamlNode: currentYamlNode,
                                    currentBinding: currentBinding);
                            }
                        }

                        // The member becomes leftIdentifier, so in A.B.C the name C is checked
                        // against B. previousToken must be set here because continue skips the
                        // update at the bottom of the loop.
                        leftIdentifier = token.Text;

                        previousToken = token;

                        continue;
                    }

                    // ---------------------------------------------
                    // NORMAL IDENTIFIER
                    // ---------------------------------------------

                    var identifierName = token.Text;

                    // Every identifier token not directly after a dot must appear among the
                    // resolved names exactly as written.
                    if (!knownIdentifiers.ContainsKey(identifierName))
                    {
                        _logger.Log(
                            RSLogLevel.TRACE,
                            "[IdentifierValidationRule] " +
                            "Unknown identifier '" +
                            identifierName +
                            "'");

                        return CreateDiagnostic(
                            message: "Unknown identifier '" +
                                     identifierName +
                                     "'",
                            token: token,
                            currentYamlNode: currentYamlNode,
                            currentBinding: currentBinding);
                    }

                    leftIdentifier = token.Text;
                }

                // Dots, operators and all other tokens also update previousToken, so an identifier
                // counts as a member only when the token right before it is a DOT.
                previousToken = token;
            }

            return null;
        }

        /// <summary>
        /// Maps a token to document coordinates by adding its character offsets to the start of the
        /// value range, on the value's start line. StopIndex is inclusive, hence the +1 for an
        /// exclusive end. Example: in 'a &gt; xyz' the token xyz has StartIndex 4 and StopIndex 6;
        /// with the value starting at character 10 the range runs from 14 to 17. When the node has
        /// no value range, null is returned and nothing is reported.
        /// </summary>
        private ValidationDiagnostic? CreateDiagnostic(
         string message,
         IToken token,
         YamlNode currentYamlNode,
         SchemaBinding currentBinding)
        {
            var valueRange =
                YamlNodeSemantics.GetValueRange(currentYamlNode);

            if (valueRange == null)
            {
                return null;
            }

            // ---------------------------------------------------------
            // EXPRESSION TOKEN CHARACTER OFFSET
            // ---------------------------------------------------------

            // AntlrInputStream is single-line.
            // Column == absolute character offset in the expression.
            var expressionStartColumn = token.StartIndex;
            var expressionEndColumn = token.StopIndex + 1;

            // ---------------------------------------------------------
            // TRANSLATE INTO YAML COORDINATES
            // ---------------------------------------------------------

            // This assumes quoted single-line expression values.
            var start = new Position(
                valueRange.Start.Line,
                valueRange.Start.Character + expressionStartColumn);

            var end = new Position(
                valueRange.Start.Line,
                valueRange.Start.Character + expressionEndColumn);

            var expressionRange = new Range(start, end);

            var issuePath =
                IssuePathBuilder.Build(currentBinding);

            return  ValidationDiagnosticFactory
                    .Create(
                        severity: ValidationSeverity.ERROR,
                        code: ValidationCode.INVALID_REFERENCE,
                        codeParams: [message],
                        issuePath: issuePath,
                        node: currentYamlNode,
                        range: expressionRange,
                        squiggle: true);
        }
    }
}
