/*
 * Checks a scalar field's literal against its schema, in the VALUE pass. It first checks that the
 * node has scalar shape, then, when the schema lists enum names, that the value is one of them,
 * then that the value parses as the declared value kind. The value and the enum names both pass
 * through NormalizeLiteral before comparison. The first failure is returned as a diagnostic
 * carrying the node's scalar text, and value kinds without a case in the switch accept any text.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types;
using SELDANOR.WhaleRider.Types.Schema;
using SELDANOR.WhaleRider.Types.Utils;
using System.Globalization;

namespace SELDANOR.WhaleRider.Lang.Core
{    
    public sealed class ScalarValidationRule : IValidationRule
    {
        private readonly IRSLogger _logger;
        public ValidationPass Pass => ValidationPass.VALUE;
        public ScalarValidationRule(IRSLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Every exit other than the final null returns a diagnostic, so at most one problem is
        /// reported per node.
        /// </summary>
        public ValidationDiagnostic? Validate(
            SchemaBinding currentBinding,
            SchemaBinding documentBinding)
        {
            _logger.Log(RSLogLevel.TRACE, $"[ValueValidation] Enter | Rule="+Pass);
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

            // -----------------------------------------------------------------
            // ONLY SCALAR NODES
            // -----------------------------------------------------------------
            if (currentSchemaNode.StructureKind != SchemaStructureKind.SCALAR)            
            {
                return null;
            }

            // A node whose variant is NONE is skipped, as is a node whose scalar value cannot be
            // read.
            if (currentYamlNode.Variant == YamlNodeVariant.NONE)
            {
                return null;
            }

            // -----------------------------------------------------------------
            // RAW VALUE
            // -----------------------------------------------------------------
            if (!YamlNodeSemantics.TryGetScalarValue(
                    currentYamlNode,
                    out var rawValue))
            {
                return null;
            }

            // Type mismatch :: user is trying to use a mapping or sequence instead of a scalar.
            if (!YamlNodeSemantics.IsScalarLike(currentYamlNode))
            {
                // This test comes before normalization and before the enum and kind checks, so a
                // value of the wrong shape is reported only as INVALID_SCALAR_TYPE.
                return Invalid(currentBinding);
            }

            var normalizedValue = NormalizeLiteral(rawValue);

            // -----------------------------------------------------------------
            // ENUM
            // -----------------------------------------------------------------
            var enumDefinition = currentSchemaNode.EnumDefinition;

            // Enum names are compared ordinally after the same normalization as the value: the
            // match is case-sensitive but ignores surrounding quotes. An enum failure is reported
            // before, and instead of, any kind check.
            if (enumDefinition?.Values is { Count: > 0 } )
            {                
                var matched = enumDefinition
                                        .Values
                                        .Any(v => string.Equals(
                                            NormalizeLiteral(v.Name),
                                            normalizedValue,
                                            StringComparison.Ordinal));

                if (!matched)
                {
                    return CreateDiagnostic(
                                ValidationSeverity.ERROR,
                                ValidationCode.INVALID_ENUM_VALUE,
                                currentBinding!);
                }
            }

            // -----------------------------------------------------------------
            // VALUE KIND
            // -----------------------------------------------------------------
            var valueKind = currentSchemaNode.ValueKind;
            // Example: 42 passes INTEGER, while 3000000000 fails because it is outside int's
            // range. NumberStyles.Float accepts 1.5e3 but not 1,5. bool.TryParse accepts True or
            // false in any case but not yes. Duration and time formats are whatever TypeUtilities
            // accepts.
            switch (valueKind)
            {                
                case SchemaValueKind.INTEGER:
                    if (!int.TryParse(
                            normalizedValue,
                            NumberStyles.Integer,
                            CultureInfo.InvariantCulture,
                            out _))
                    {
                        return Invalid(currentBinding!);
                    }
                    break;

                case SchemaValueKind.FLOAT:
                    if (!double.TryParse(
                            normalizedValue,
                            NumberStyles.Float,
                            CultureInfo.InvariantCulture,
                            out _))
                    {
                        return Invalid(currentBinding!);
                    }
                    break;

                case SchemaValueKind.BOOLEAN:
                    if (!bool.TryParse(normalizedValue, out _))
                    {
                        return Invalid(currentBinding!);
                    }
                    break;

                case SchemaValueKind.DURATION:
                    TimeSpan parsedDuration = default;
                    if (!TypeUtilities.TryParseDuration( normalizedValue, out parsedDuration))
                    {
                        return Invalid(currentBinding!);
                    }
                    break;

                case SchemaValueKind.TIME:
                    DateTimeOffset parsedTime = default;

                    if (!TypeUtilities.TryParseTime( normalizedValue, out parsedTime))
                    {
                        return Invalid(currentBinding!);
                    }
                    break;
            }            

            return null;
        }

        /// <summary>
        /// Trims whitespace, then double quotes, then single quotes from both ends, in that order,
        /// and a null value stays null. Example: 'abc' wrapped in double quotes becomes abc. But
        /// "x" wrapped in single quotes ends as "x" with its double quotes kept, because they
        /// surface only after the double-quote trim has already run.
        /// </summary>
        private static string? NormalizeLiteral(string? value)
        {
            return value?
                    .Trim()
                    .Trim('"')
                    .Trim('\'');
        }

        private static ValidationDiagnostic? Invalid(SchemaBinding schemaBinding)
        {
            return CreateDiagnostic(
                    ValidationSeverity.ERROR,
                    ValidationCode.INVALID_SCALAR_TYPE,
                    schemaBinding!);
        }
        /// <summary>
        /// The diagnostic parameter is the scalar text as read from the node, not the normalized
        /// value, and the range covers the value.
        /// </summary>
        private static ValidationDiagnostic? CreateDiagnostic(
            ValidationSeverity severity,
            ValidationCode code,                
            SchemaBinding schemaBinding)
        {
            var yamlNode = schemaBinding.YamlNode!;

            YamlNodeSemantics.TryGetScalarValue(
                yamlNode,
                out var nodeValue);

            var range = YamlNodeSemantics.GetValueRange(yamlNode);

            var issuePath = IssuePathBuilder.Build(schemaBinding);

            return ValidationDiagnosticFactory
                    .Create(
                        severity: severity,
                        code: code,
                        codeParams: [ nodeValue ],
                        issuePath: issuePath,
                        node: yamlNode,
                        range: range,
                        squiggle: true);
        }
    }
}
