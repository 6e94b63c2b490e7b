/*
 * Enforces two requirements inside an indicator item that depend on the values of other fields.
 * MEASUREMENT must have a non-blank scalar value when DOMAIN parses to a DataDomain other than the
 * enum's default. Every step whose TYPE parses to a step type that StepArgRegistry supports must
 * have an ARGS child. The measurement check runs first, and at most one MISSING_REQUIRED_FIELD
 * diagnostic is returned per call, built by CreateMissingFieldDiagnostic.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Definitions;
using System;
using System.Linq;

namespace SELDANOR.WhaleRider.Lang.Core
{
    public sealed class ContextualFieldRequirementsRule : IValidationRule
    {
        private readonly IRSLogger _logger;
        private readonly bool _squiggle;
        
        public ContextualFieldRequirementsRule(IRSLogger logger, bool squiggle)
        {
            // The logger is required: a null logger throws at construction.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _squiggle = squiggle;
        }

        public ValidationPass Pass => ValidationPass.COMPLETENESS;

        public ValidationDiagnostic Validate(
            SchemaBinding currentBinding,
            SchemaBinding documentBinding)
        {
            // Any binding not named INDICATORS_ITEM gets no diagnostic from this rule.
            if (!IsIndicatorItem(currentBinding))
                return null;

            // When both requirements fail, only the measurement diagnostic is returned.
            var diag = ValidateMeasurementRequirement(currentBinding);
            if (diag != null)
                return diag;

            diag = ValidateStepArgumentRequirements(currentBinding);
            if (diag != null)
                return diag;

            return null;
        }

        // -------------------------------------------------
        // MEASUREMENT REQUIRED FOR NON-DEFAULT DOMAIN
        // -------------------------------------------------

        private ValidationDiagnostic ValidateMeasurementRequirement(
            SchemaBinding indicatorBinding)
        {
            // An indicator with no children gets nothing from this rule; reporting missing fields
            // in general is left to the other checks.
            var children = indicatorBinding.Children;
            if (children == null || children.Count == 0)
                return null;

            // Find DOMAIN
            var domainBinding = children.FirstOrDefault(b =>
                string.Equals(b.SchemaNode?.Name,
                              "DOMAIN",
                              StringComparison.Ordinal));

            if (domainBinding?.YamlNode == null)
                return null;

            // A missing DOMAIN, or one without a scalar value, turns this requirement off instead
            // of producing an error.
            if (!YamlNodeSemantics.TryGetScalarValue(domainBinding.YamlNode, out var domainValue))
                return null;

            // Parsing ignores case; a value that is not a DataDomain member skips the check.
            if (!Enum.TryParse(domainValue, true, out DataDomain domain))
                return null;

            // A domain that parses to the enum's default value does not need MEASUREMENT.
            if (domain == default)
                return null;

            // Find MEASUREMENT
            var measurementBinding = children.FirstOrDefault(b =>
                string.Equals(b.SchemaNode?.Name,
                              "MEASUREMENT",
                              StringComparison.Ordinal));

            // MEASUREMENT is satisfied only by a scalar value that is not blank, so a key with an
            // empty or whitespace value is still reported as missing.
            if (measurementBinding?.YamlNode != null &&
                YamlNodeSemantics.TryGetScalarValue(measurementBinding.YamlNode, out var measurementValue) &&
                !string.IsNullOrWhiteSpace(measurementValue))
            {
                return null;
            }

            // The diagnostic is placed on the indicator item itself, with the path ending in
            // ".MEASUREMENT".
            return CreateMissingFieldDiagnostic(
                indicatorBinding,
                "MEASUREMENT");
        }

        // -------------------------------------------------
        // STEP MUST HAVE ARGS IF TYPE SUPPORTS ARGUMENTS
        // -------------------------------------------------

        private ValidationDiagnostic ValidateStepArgumentRequirements(
            SchemaBinding indicatorBinding)
        {
            var stepsBinding = indicatorBinding.Children
                .FirstOrDefault(x => string.Equals(
                    x.SchemaNode?.Name,
                    "STEPS",
                    StringComparison.Ordinal));

            // Indicators without STEPS have no step arguments to check.
            if (stepsBinding == null)
                return null;

            foreach (var stepItem in stepsBinding.Children)
            {
                var typeBinding = stepItem.Children
                    .FirstOrDefault(x =>
                        string.Equals(
                            x.SchemaNode?.Name,
                            "TYPE",
                            StringComparison.Ordinal));

                // When no TYPE child exists, typeBinding is null and TryGetScalarValue receives a
                // null node; a false result skips the step.
                if (!YamlNodeSemantics.TryGetScalarValue(
                        typeBinding?.YamlNode,
                        out var typeValue))
                    continue;

                // Step types are parsed ignoring case; a value that does not parse is skipped, not
                // reported.
                if (!Enum.TryParse(typeValue, true, out IndicatorStepType stepType))
                    continue;

                // Only step types that StepArgRegistry says support arguments must have ARGS.
                if (!StepArgRegistry.Supports(stepType))
                    continue;

                var argsBinding = stepItem.Children
                    .FirstOrDefault(x =>
                        string.Equals(
                            x.SchemaNode?.Name,
                            "ARGS",
                            StringComparison.Ordinal));

                // Only the presence of an ARGS binding is checked, not its content; the first step
                // missing it, in order, is reported on that step item.
                if (argsBinding == null)
                {
                    return CreateMissingFieldDiagnostic(
                        stepItem,
                        "ARGS");
                }
            }

            return null;
        }

        /// <summary>
        /// Anchors the diagnostic on the binding's YAML node, or on its parent's when the binding
        /// has none. If neither node exists it returns null, so the caller sees no issue. Example:
        /// an issue path "P" and field "ARGS" give the path "P.ARGS".
        /// </summary>
        private ValidationDiagnostic CreateMissingFieldDiagnostic(
            SchemaBinding binding,
            string fieldName)
        {
            var yamlNode = binding.YamlNode ?? binding.Parent?.YamlNode;

            if (yamlNode == null)
                return null;

            var range =
                YamlNodeSemantics.GetKeyRange(yamlNode) ??
                YamlNodeSemantics.GetStructuralRange(yamlNode);

            var issuePath = IssuePathBuilder.Build(binding);

            var missingFieldPath = string.IsNullOrEmpty(issuePath)
                ? fieldName
                : $"{issuePath}.{fieldName}";

            return ValidationDiagnosticFactory.Create(
                ValidationSeverity.ERROR,
                ValidationCode.MISSING_REQUIRED_FIELD,
                [fieldName],
                missingFieldPath,
                yamlNode,
                range,
                _squiggle
            );
        }

        private static bool IsIndicatorItem(SchemaBinding binding) =>
            string.Equals(
                binding.SchemaNode?.Name,
                "INDICATORS_ITEM",
                StringComparison.Ordinal);
    }
}
