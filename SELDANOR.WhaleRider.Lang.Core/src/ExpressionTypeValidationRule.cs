/*
 * Checks that an expression value yields the kind its schema field expects, in the VALUE pass. The
 * injected IExpressionTypeEvaluator computes the actual kind from the text, the binding and the
 * YAML node. ResolveExpectedKind maps the schema node's name to an expected kind. A diagnostic is
 * raised only when both kinds are known and differ, and it carries the expected and actual kind
 * names.
 */
namespace SELDANOR.WhaleRider.Lang.Core
{
    using OmniSharp.Extensions.LanguageServer.Protocol.Models;
    using SELDANOR.Framework.Common.Types.Interfaces;
    using SELDANOR.WhaleRider.Lang.Core.Expression;
    using SELDANOR.WhaleRider.Types;
    using SELDANOR.WhaleRider.Types.Schema;

    public sealed class ExpressionTypeValidationRule : IValidationRule
    {
        private readonly IRSLogger _logger;
        private readonly IExpressionTypeEvaluator _typeEvaluator;
        public ValidationPass Pass => ValidationPass.VALUE;
        public ExpressionTypeValidationRule(
                                IRSLogger logger,
                                IExpressionTypeEvaluator typeEvaluator)
        {
            _logger = logger;
            _typeEvaluator = typeEvaluator;
        }

        /// <summary>
        /// There is no scalar-shape or blank-text test here: any value that yields a scalar string
        /// is handed to the evaluator, and an UNKNOWN result from it ends the call quietly.
        /// </summary>
        public ValidationDiagnostic? Validate(
            SchemaBinding currentBinding,
            SchemaBinding documentBinding)
        {            
            // All three nodes must be present; if one is missing, the call ends with a trace entry
            // and no diagnostic.
            var documentSchemaNode = documentBinding?.SchemaNode;
            var currentSchemaNode = currentBinding?.SchemaNode;
            var currentYamlNode = currentBinding?.YamlNode;

            if (documentSchemaNode == null ||
                currentSchemaNode == null ||
                currentYamlNode == null)
            {
                _logger.Log(RSLogLevel.TRACE, "ExpressionTypeValidation EXIT | Reason=InvalidBinding");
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
            // EXPRESSION TEXT
            // ---------------------------------------------------------

            if (!YamlNodeSemantics.TryGetScalarValue(
                currentYamlNode,
                out var rawExpression))
            {
                return null;
            }

            // ---------------------------------------------------------
            // EVALUATE ACTUAL TYPE
            // ---------------------------------------------------------

            var actualKind =
                _typeEvaluator.Evaluate(
                    rawExpression!,
                    currentBinding,
                    currentYamlNode);

            // Unknown is informational until identifiers/functions exist.
            if (actualKind == ExpressionValueKind.UNKNOWN)
            {
                return null;
            }

            // ---------------------------------------------------------
            // RESOLVE EXPECTED EXPRESSION KIND
            // ---------------------------------------------------------

            var expectedKind = ResolveExpectedKind(currentSchemaNode);

            // Fields missing from the name mapping have no expectation, so any evaluated kind is
            // accepted for them.
            if (expectedKind == ExpressionValueKind.UNKNOWN)
            {
                return null;
            }

            // ---------------------------------------------------------
            // TYPE MATCH
            // ---------------------------------------------------------

            if (actualKind == expectedKind)
            {
                return null;
            }

            _logger.Log(
                RSLogLevel.TRACE,
                $"[InvalidExpressionType] FAIL | " +
                $"Expected={expectedKind} " +
                $"Actual={actualKind} " +
                $"Expr='{rawExpression}'");

            // When no value range is available, the node's structural range is used so the
            // diagnostic still has a location.
            var range =
                YamlNodeSemantics.GetValueRange(currentYamlNode)
                ?? YamlNodeSemantics.GetStructuralRange(currentYamlNode);

            var issuePath =
                IssuePathBuilder.Build(currentBinding);

            return ValidationDiagnosticFactory
                        .Create(
                            severity: ValidationSeverity.ERROR,
                            code: ValidationCode.INVALID_EXPRESSION_TYPE,
                            codeParams: [ expectedKind.ToString(), actualKind.ToString() ],
                            issuePath: issuePath,
                            node: currentYamlNode,
                            range: range,
                            squiggle: true);
        }

        /// <summary>
        /// The schema node name must match exactly and case-sensitively, since a C# string switch
        /// compares ordinally. FILTER, IS and IF expect BOOLEAN, and any other name yields UNKNOWN.
        /// Example: a MEASUREMENT expression evaluated as BOOLEAN expects NUMERIC and yields the
        /// parameters NUMERIC and BOOLEAN.
        /// </summary>
        private static ExpressionValueKind ResolveExpectedKind(SchemaNode schemaNode)
        {
            // Minimal semantic mapping.

            return schemaNode.Name switch
            {
                "MEASUREMENT" => ExpressionValueKind.NUMERIC,
                "FILTER" => ExpressionValueKind.BOOLEAN,
                "IS" => ExpressionValueKind.BOOLEAN,
                "IF" => ExpressionValueKind.BOOLEAN,

                _ => ExpressionValueKind.UNKNOWN
            };
        }
    }
}
