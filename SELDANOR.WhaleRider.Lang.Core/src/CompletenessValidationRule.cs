/*
 * Checks one schema binding for missing content and returns the first problem it finds as an error
 * diagnostic, or null if there is none. Indicator items are handed to
 * ValidateIndicatorCompleteness, which asks the indicator field resolver which fields are
 * required. Every other binding goes through four checks in a fixed order: required mapping
 * children, an empty required sequence, sequence items with nothing after the dash, and a scalar
 * given only as a key. Every diagnostic is built by CreateDiagnostic, which passes on the squiggle
 * flag given to the constructor.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Schema;
using System;
using System.Linq;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace SELDANOR.WhaleRider.Lang.Core
{
    public sealed class CompletenessValidationRule : IValidationRule
    {
        private readonly IRSLogger _logger;
        private readonly IIndicatorFieldResolver _indicatorFieldResolver;
        /// <summary>
        /// Passed unchanged to ValidationDiagnosticFactory for every diagnostic this rule creates.
        /// </summary>
        private readonly bool _squiggle;

        public CompletenessValidationRule(IRSLogger logger, IIndicatorFieldResolver indicatorFieldResolver, bool squiggle)
        {
            _logger = logger;
            _indicatorFieldResolver = indicatorFieldResolver;
            _squiggle = squiggle; 
        }

        public ValidationPass Pass => ValidationPass.COMPLETENESS;

        public ValidationDiagnostic Validate(SchemaBinding currentBinding, SchemaBinding documentBinding)
        {
            var currentSchemaNode   = currentBinding?.SchemaNode;
            var currentYamlNode = currentBinding?.YamlNode;
            // A null Children collection becomes an empty array, so the Count and Any calls below
            // need no null checks.
            var currentChildren = currentBinding?.Children ?? Array.Empty<SchemaBinding>();

            // A binding without a schema node, without a YAML node, or with no document binding
            // gets no diagnostic.
            if (currentSchemaNode == null || currentYamlNode == null || documentBinding == null)
            {
                _logger.Log(RSLogLevel.DEBUG, "CompletenessValidation EXIT | Reason=InvalidBinding");
                return null;
            }

            _logger.Log(
                RSLogLevel.DEBUG,
                $"CompletenessValidation ENTER | " +
                $"Schema={currentSchemaNode.Name} | " +
                $"Kind={currentSchemaNode.StructureKind} | " +
                $"YamlVariant={currentYamlNode.Variant} | " +
                $"Children={currentChildren.Count}"
            );

            // Indicator items return here whatever the result, so none of the generic checks below
            // ever run for a binding named INDICATORS_ITEM.
            if (IsIndicatorItem(currentBinding))
            {
                _logger.Log(
                    RSLogLevel.DEBUG,
                    $"CompletenessValidation | IndicatorItem detected | Schema={currentSchemaNode.Name}"
                );

                return ValidateIndicatorCompleteness(currentBinding);
            }

            // -------------------------------------------------
            // REQUIRED MAPPING CHILDREN
            // -------------------------------------------------
            if (currentSchemaNode.Children != null &&
                currentSchemaNode.Children.Count > 0)
            {
                // Ordering by Precedence fixes which field is reported: if two required children
                // are missing, only the one with the lower Precedence appears, because the loop
                // returns on the first miss.
                foreach (var childSchema in currentSchemaNode.Children.Values
                             .OrderBy(x => x.Precedence))
                {
                    if (!childSchema.IsRequired)
                        continue;

                    // A child counts as present only when it is bound to the very same schema node
                    // instance; matching names are not enough here.
                    bool exists = currentChildren.Any(c =>
                        ReferenceEquals(c.SchemaNode, childSchema));

                    _logger.Log(
                        RSLogLevel.DEBUG,
                        $"CompletenessValidation | RequiredChildCheck | " +
                        $"Parent={currentSchemaNode.Name} | " +
                        $"Child={childSchema.Name} | Exists={exists}"
                    );

                    if (!exists)
                    {
                        // The diagnostic sits on the parent's key when it has one, otherwise on
                        // its structural range.
                        var range =
                            YamlNodeSemantics.GetKeyRange(currentYamlNode) ??
                            YamlNodeSemantics.GetStructuralRange(currentYamlNode);

                        var issuePath =  IssuePathBuilder.Build(currentBinding);

                        // Example: an issue path of "A.B" and a missing child "C" give "A.B.C"; an
                        // empty issue path gives just "C".
                        var missingFieldPath = string.IsNullOrEmpty(issuePath)
                            ? childSchema.Name
                            : $"{issuePath}.{childSchema.Name}";

                        _logger.Log(
                            RSLogLevel.WARN,
                            $"CompletenessValidation ISSUE | MissingRequiredField | " +
                            $"Path={missingFieldPath} | Missing={childSchema.Name}"
                        );

                        return CreateDiagnostic(
                            ValidationCode.MISSING_REQUIRED_FIELD,
                            [childSchema.Name],
                            missingFieldPath,
                            currentYamlNode,
                            range
                        );
                    }
                }
            }

            // -------------------------------------------------
            // REQUIRED SEQUENCE MUST HAVE AT LEAST ONE ITEM
            // -------------------------------------------------
            if (currentSchemaNode.StructureKind == SchemaStructureKind.Sequence &&
                currentSchemaNode.IsRequired &&
                currentChildren.Count == 0)
            {
                // Reached only for a required sequence with no bound items; an optional empty
                // sequence passes every check in this method.
                var range =
                    YamlNodeSemantics.GetKeyRange(currentYamlNode) ??
                    YamlNodeSemantics.GetStructuralRange(currentYamlNode);

                var issuePath =  IssuePathBuilder.Build(currentBinding);

                _logger.Log(
                    RSLogLevel.WARN,
                    $"CompletenessValidation ISSUE | EmptyRequiredSequence | " +
                    $"Path={issuePath} | Schema={currentSchemaNode.Name}"
                );

                // The only code parameter is a hint text about adding a dash, not a field name.
                return CreateDiagnostic(
                    ValidationCode.MISSING_REQUIRED_FIELD,
                    [$"Add dash ( {'-'} )"],
                    issuePath,
                    currentYamlNode,
                    range
                );
            }
            
            // An empty required sequence has already returned above, so this loop runs only when
            // the sequence has items.
            if (currentSchemaNode.StructureKind == SchemaStructureKind.Sequence &&
                currentChildren.Count > 0)
            {
                foreach (var child in currentChildren)
                {
                    // Children that have no YAML node, or whose node VariantUtils does not treat
                    // as a sequence item, are ignored.
                    if (child.YamlNode == null)
                        continue;

                    if (!VariantUtils.IsSequenceItem(child.YamlNode))
                        continue;

                    // Check whether anything EXISTS after the dash
                    bool hasContent =
                        child.Children != null &&
                        child.Children.Count > 0;

                    // A dash with no bound children is reported, and the loop stops at the first
                    // such item, in the order of currentChildren.
                    if (!hasContent)
                    {
                        // The range comes from the item's own structural range, not from the
                        // parent sequence's key.
                        var structuralRange =
                            YamlNodeSemantics.GetStructuralRange(child.YamlNode);

                        var issuePath =
                            IssuePathBuilder.Build(child);

                        _logger.Log(
                            RSLogLevel.WARN,
                            $"CompletenessValidation ISSUE | IncompleteSequenceItem | " +
                            $"Path={issuePath} | Schema={child.SchemaNode?.Name}"
                        );

                        return CreateDiagnostic(
                            ValidationCode.INCOMPLETE_VALUE,
                            [$"{'-'}"],
                            issuePath,
                            child.YamlNode,
                            structuralRange
                        );
                    }
                }
            }

            // -------------------------------------------------
            // SCALAR MUST HAVE VALUE
            // -------------------------------------------------
            if (currentSchemaNode.StructureKind == SchemaStructureKind.Scalar &&
                currentYamlNode.Variant == YamlNodeVariant.KEY)
            {
                // The range is the key range alone, with no structural fallback.
                var valueRange =
                    YamlNodeSemantics.GetKeyRange(currentYamlNode);

                var issuePath =
                    IssuePathBuilder.Build(currentBinding);

                _logger.Log(
                    RSLogLevel.WARN,
                    $"CompletenessValidation ISSUE | IncompleteScalar | " +
                    $"Path={issuePath} | Schema={currentSchemaNode.Name}"
                );

                // The boolean result of TryGetKey is not checked; key is passed as the code
                // parameter exactly as TryGetKey leaves it.
                YamlNodeSemantics.TryGetKey(currentYamlNode, out var key);
                return CreateDiagnostic(
                    ValidationCode.INCOMPLETE_VALUE,
                    [ key ],
                    issuePath,
                    currentYamlNode,
                    valueRange
                );
            }

            // Reached only when none of the checks above produced a diagnostic.
            _logger.Log(
                RSLogLevel.DEBUG,
                $"CompletenessValidation EXIT | NoIssues | Schema={currentSchemaNode.Name}"
            );

            return null;
        }
        
        /// <summary>
        /// Applies only to bindings in the BoundSpecific state. Required fields come from the
        /// resolver's Allowed set and are matched to children by name, not by schema node identity.
        /// The first required field that is missing, in the order of Allowed, is reported.
        /// </summary>
        private ValidationDiagnostic ValidateIndicatorCompleteness(SchemaBinding indicatorBinding)
        {
            if (indicatorBinding.State != SchemaBindingState.BoundSpecific)
            {
                _logger.Log(
                    RSLogLevel.DEBUG,
                    $"IndicatorCompleteness EXIT | Reason=UnresolvedBinding"
                );
                return null;
            }

            // If the resolver returns nothing, or returns a field set without an Allowed
            // collection, there is nothing to check against.
            var fieldSet = _indicatorFieldResolver.Resolve(indicatorBinding);
            if (fieldSet?.Allowed == null)
            {
                _logger.Log(
                    RSLogLevel.DEBUG,
                    $"IndicatorCompleteness EXIT | Reason=NoFieldSet"
                );
                return null;
            }

            var indicatorChildren = indicatorBinding.Children
                                    ?? Array.Empty<SchemaBinding>();

            _logger.Log(
                RSLogLevel.DEBUG,
                $"IndicatorCompleteness START | AllowedFields={fieldSet.Allowed.Count}"
            );

            foreach (var field in fieldSet.Allowed)
            {
                if (!field.IsRequired)
                    continue;

                // The name comparison is ordinal and case-sensitive, and a child with a null
                // schema node never matches.
                bool exists = indicatorChildren.Any(c =>
                    string.Equals(
                        c.SchemaNode?.Name,
                        field.Name,
                        StringComparison.Ordinal
                    )
                );

                _logger.Log(
                    RSLogLevel.DEBUG,
                    $"IndicatorCompleteness | RequiredFieldCheck | " +
                    $"Field={field.Name} | Exists={exists}"
                );

                if (!exists)
                {
                    // Validate has already rejected a binding with a null YAML node before calling
                    // this method.
                    var indicatorNode = indicatorBinding.YamlNode;

                    var range =
                        YamlNodeSemantics.GetKeyRange(indicatorNode) ??
                        YamlNodeSemantics.GetStructuralRange(indicatorNode);

                    var issuePath = IssuePathBuilder.Build(indicatorBinding);

                    var missingFieldPath = string.IsNullOrEmpty(issuePath)
                        ? field.Name
                        : $"{issuePath}.{field.Name}";

                    _logger.Log(
                        RSLogLevel.WARN,
                        $"IndicatorCompleteness ISSUE | MissingRequiredField | " +
                        $"Path={missingFieldPath} | Field={field.Name}"
                    );

                    return CreateDiagnostic(
                        ValidationCode.MISSING_REQUIRED_FIELD,
                        [field.Name],
                        missingFieldPath,
                        indicatorNode,
                        range
                    );
                }
            }

            _logger.Log(
                RSLogLevel.DEBUG,
                $"IndicatorCompleteness EXIT | NoIssues"
            );

            return null;
        }        
        
        /// <summary>
        /// Validate checks SchemaNode for null before it calls this, so the name can be read
        /// directly.
        /// </summary>
        private static bool IsIndicatorItem(SchemaBinding binding) =>
            string.Equals(binding.SchemaNode.Name, "INDICATORS_ITEM", StringComparison.Ordinal);
        
        /// <summary>
        /// Every diagnostic from this rule has ERROR severity and uses the squiggle flag from the
        /// constructor.
        /// </summary>
        private ValidationDiagnostic CreateDiagnostic(ValidationCode code, string[] codeParams, string issuePath, YamlNode node, Range range)
        {
            return ValidationDiagnosticFactory.Create(
                ValidationSeverity.ERROR,
                code,
                codeParams,
                issuePath,
                node,
                range,
                _squiggle
            );
        }

    }
}
