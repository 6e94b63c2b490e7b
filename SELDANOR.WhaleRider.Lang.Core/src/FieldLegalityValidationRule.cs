/*
 * Decides whether a field may appear under its parent mapping and reports it as FORBIDDEN_FIELD if
 * it may not. Only bindings whose parent is a mapping in the BoundSpecific state are checked.
 * Under an INDICATORS_ITEM parent, the indicator field resolver's Forbidden and Allowed sets
 * decide; under any other mapping, the field name must be a key of the parent schema's Children.
 * Diagnostics always have ERROR severity and are drawn with a squiggle on the field's key.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Schema;
using System;
using System.Linq;

namespace SELDANOR.WhaleRider.Lang.Core
{
    /// <summary>
    /// FIELD LEGALITY RULE
    ///
    /// Responsibilities:
    /// - Detect fields that do not exist in schema structure
    /// - Detect fields that are forbidden by indicator type
    /// </summary>
    public sealed class FieldLegalityValidationRule : IValidationRule
    {
        private readonly IRSLogger _logger;
        private readonly IIndicatorFieldResolver _indicatorFieldResolver;

        /// <summary>
        /// Unlike the completeness rules, this rule runs in the SCHEMA pass.
        /// </summary>
        public ValidationPass Pass => ValidationPass.SCHEMA;
        
        public FieldLegalityValidationRule(
            IRSLogger logger, 
            IIndicatorFieldResolver indicatorFieldResolver)
        {
            _logger = logger;
            _indicatorFieldResolver = indicatorFieldResolver;
        }

        public ValidationDiagnostic Validate(
            SchemaBinding currentBinding,
            SchemaBinding documentBinding)
        {
            var currentSchemaNode   = currentBinding?.SchemaNode;
            var currentYamlNode = currentBinding?.YamlNode;

            if (currentSchemaNode == null || currentYamlNode == null || documentBinding == null)
            {
                _logger.Log(RSLogLevel.DEBUG, "CompletenessValidation EXIT | Reason=InvalidBinding");
                return null;
            }

            var parent = currentBinding.Parent;
            
            // Fields whose parent is missing, not bound to a specific schema node, or not a
            // mapping (for example sequence items) are not checked by this rule.
            if (parent?.SchemaNode == null ||
                parent.State != SchemaBindingState.BoundSpecific ||
                parent.SchemaNode.StructureKind != SchemaStructureKind.Mapping)
            {
                return null;
            }

            // ==========================================================
            // LEVEL 1 - INDICATORS ITEM CONTEXT
            // ==========================================================
            if (IsIndicatorItem(parent))
            {
                // When the resolver returns no field set the field is accepted; because this
                // branch always returns, the generic key check below never runs for children of an
                // indicator item.
                var fieldSet =  _indicatorFieldResolver.Resolve(parent);
                if (fieldSet == null)
                    return null;

                string fieldName = currentSchemaNode.Name;

                // Forbidden takes precedence: a name listed in both Forbidden and Allowed is still
                // reported.
                var isForbidden =
                    fieldSet.Forbidden != null &&
                    fieldSet.Forbidden.Any(f => f.Name == fieldName);

                // A null or empty Allowed set allows every name that is not forbidden. Example:
                // with Allowed empty and Forbidden {X}, a field X is reported and a field Y
                // passes.
                var isAllowed =
                    fieldSet.Allowed == null ||
                    fieldSet.Allowed.Count == 0 ||
                    fieldSet.Allowed.Any(f => f.Name == fieldName);

                if (isForbidden || !isAllowed)
                {
                    return CreateDiagnostic(
                        currentBinding,
                        ValidationCode.FORBIDDEN_FIELD,
                        fieldName
                    );
                }

                return null;
            }

            // ==========================================================
            // GENERIC MAPPING CONTEXT (LEVEL 0, 2, 3)
            // ==========================================================
            if (parent.SchemaNode.Children != null &&
                !parent.SchemaNode.Children.ContainsKey(currentSchemaNode.Name))
            {
                // A parent schema whose Children is null accepts any field name; otherwise the
                // lookup follows the key comparer of the Children dictionary.
                return CreateDiagnostic(
                    currentBinding,
                    ValidationCode.FORBIDDEN_FIELD,
                    currentSchemaNode.Name
                );
            }

            return null;
        }

        // ==========================================================
        // HELPERS
        // ==========================================================

        private static bool IsIndicatorItem(SchemaBinding parent)
        {
            // Callers pass only parents whose SchemaNode has already been checked for null.
            return string.Equals(
                parent.SchemaNode.Name,
                "INDICATORS_ITEM",
                StringComparison.Ordinal);
        }

        /// <summary>
        /// The range is the key range alone, with no fallback, and the squiggle flag is always true
        /// because this rule takes no squiggle setting.
        /// </summary>
        private static ValidationDiagnostic CreateDiagnostic(
            SchemaBinding schemaBinding,
            ValidationCode code,
            string fieldName)
        {
            var yamlNode = schemaBinding.YamlNode;
            var range = YamlNodeSemantics.GetKeyRange(yamlNode);
            var issuePath = IssuePathBuilder.Build(schemaBinding);

            return ValidationDiagnosticFactory.Create(
                ValidationSeverity.ERROR,
                code,
                new[] { fieldName },
                issuePath,
                yamlNode,
                range,
                squiggle: true
            );
        }
    }
}
