/*
 * Checks the syntax of scalar values whose schema node is marked as an expression, in the VALUE
 * pass. The raw text goes to the injected IExpressionSyntaxValidator, and only the first error it
 * reports becomes a diagnostic. That error's columns count from the start of the expression text.
 * They are shifted by the start of the YAML value range so the squiggle lands inside the document,
 * and the end is capped at the trimmed text length. The diagnostic's parameter is the slice of the
 * error's expression text between its columns.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Lang.Core.Expression;
using SELDANOR.WhaleRider.Types.Schema;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace SELDANOR.WhaleRider.Lang.Core
{    
    public sealed class ExpressionSyntaxValidationRule : IValidationRule
    {
        private readonly IRSLogger _logger;
        private readonly IExpressionSyntaxValidator _expressionValidator;
        public ExpressionSyntaxValidationRule(
                    IRSLogger logger,
                    IExpressionSyntaxValidator expressionValidator)
        {
            _logger = logger;
            _expressionValidator = expressionValidator;
        }        

        public ValidationPass Pass => ValidationPass.VALUE;

        /// <summary>
        /// Returns null for bindings lacking a document schema, schema node or YAML node, for
        /// non-scalar nodes, for schema nodes not marked as expressions, and for unreadable or
        /// blank values; those cases are left to other rules.
        /// </summary>
        public ValidationDiagnostic? Validate(
            SchemaBinding currentBinding,
            SchemaBinding documentBinding)
        {
            var documentSchemaNode = documentBinding?.SchemaNode;
            var currentSchemaNode = currentBinding?.SchemaNode;
            var currentYamlNode = currentBinding?.YamlNode;

            if (documentSchemaNode == null ||
                currentSchemaNode == null ||
                currentYamlNode == null)
            {
                _logger.Log(RSLogLevel.TRACE, "ExpressionSyntaxValidation EXIT | Reason=InvalidBinding");
                return null;
            }

            if (!YamlNodeSemantics.IsScalarLike(currentYamlNode))
            {
                return null;
            }

            // ---------------------------------------------------------
            // ONLY SCHEMA-DECLARED EXPRESSIONS
            // ---------------------------------------------------------

            if (!currentSchemaNode.IsExpression)
            {
                return null;
            }


            // ---------------------------------------------------------
            // RAW VALUE
            // ---------------------------------------------------------

            if (!YamlNodeSemantics.TryGetScalarValue(
                    currentYamlNode,
                    out var rawExpression))
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(rawExpression))
            {
                return null;
            }

            // ---------------------------------------------------------
            // VALIDATE
            // ---------------------------------------------------------

            var errors =
                _expressionValidator.Validate(rawExpression);

            if (errors.Count == 0)
            {
                return null;
            }

            // Later errors are dropped, so each value gets one diagnostic even when the validator
            // finds several.
            var firstError = errors[0];

            // ---------------------------------------------------------
            // TEMSIL EXPRESSION COORDINATES
            // ---------------------------------------------------------

            var expressionRange =
                new Range(
                    new Position(0, firstError.StartColumn),
                    new Position(0, firstError.EndColumn));

            // ---------------------------------------------------------
            // TRANSLATE EXPRESSION COORDINATES INTO YAML COORDINATES
            // ---------------------------------------------------------

            var valueRange = YamlNodeSemantics.GetValueRange(currentYamlNode);

            var translatedRange =
                TranslateExpressionRange(
                    valueRange,
                    rawExpression,
                    expressionRange);

            var issuePath =
                IssuePathBuilder.Build(currentBinding);

            // The parameter text is cut from the error's own Expression, with null treated as
            // empty. Clamping keeps the slice in bounds: start is held to 0..length and end to
            // start..length, so an end before the start yields an empty string. Example:
            // Expression 'a +' with columns 3 and 9 gives start 3, end 3 and text ''.
            var rawText = firstError.Expression ?? string.Empty;

            var safeStart = Math.Clamp(
                firstError.StartColumn,
                0,
                rawText.Length);

            var safeEnd = Math.Clamp(
                firstError.EndColumn,
                safeStart,
                rawText.Length);

            var errorText = rawText[safeStart..safeEnd];

            return ValidationDiagnosticFactory
                        .Create(
                            severity: ValidationSeverity.ERROR,
                            code: ValidationCode.INVALID_EXPRESSION_SYNTAX,
                            codeParams: [errorText],
                            issuePath: issuePath,
                            node: currentYamlNode,
                            range: translatedRange,
                            squiggle: true);
        }

        /// <summary>
        /// Shifts expression-relative columns onto the line where the YAML value starts, and both
        /// ends stay on that line. Example: a value starting at character 12, error columns 4 to 20
        /// and raw text 'a + (b' (trimmed length 6) give characters 16 to 18.
        /// </summary>
        private static Range TranslateExpressionRange(
            Range? valueRange,
            string rawValueText,
            Range errorRange)
        {
            if (errorRange == null)
            {
                return valueRange;
            }

            // YAML scalar ranges may contain quoting or trailing formatting.
            // Prefer semantic coordinates directly.

            var start = new Position(
                valueRange.Start.Line,
                valueRange.Start.Character + errorRange.Start.Character);

            var end = new Position(
                valueRange.Start.Line,
                valueRange.Start.Character +
                ClampEnd(errorRange.End.Character, rawValueText));

            return new Range(start, end);
        }
        /// <summary>
        /// Caps the end column at the length of the value with trailing whitespace removed, so the
        /// squiggle stops at the last visible character; ends at or below that length pass through
        /// unchanged.
        /// </summary>
        private static int ClampEnd(
            int expressionEnd,
            string rawValueText)
        {
            var normalizedLength = rawValueText.TrimEnd().Length;

            if (expressionEnd <= normalizedLength)
            {
                return expressionEnd;
            }
            
            return normalizedLength;
        }        
    }
}
