/*
 * Checks that the shape of a binding's YAML node matches the structure kind of its schema node,
 * and returns an INVALID_STRUCTURE error when it does not. DASH nodes are handled first: a dash
 * with no YAML children is an error, and a dash that has children is accepted without any schema
 * kind check. Otherwise mapping and sequence schemas reject nodes that YamlNodeSemantics considers
 * scalar-like, and scalar schemas reject nodes that are not scalar-like. All errors are built by
 * Error, which puts the schema name and structure kind into the code parameters.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Lang.Core
{
    /// <summary>
    /// SINGLE SOURCE OF TRUTH for:
    /// SCALAR must not be block
    /// MAPPING must be block
    /// SEQUENCE must be block
    /// DASH must own block children
    /// </summary>
    public sealed class SchemaStructureValidationRule : IValidationRule
    {
        private readonly IRSLogger _logger;

        public ValidationPass Pass => ValidationPass.SCHEMA;

        public SchemaStructureValidationRule(IRSLogger logger)
        {
            _logger = logger;
        }

        public ValidationDiagnostic Validate(
            SchemaBinding currentBinding,
            SchemaBinding documentBinding)
        {
            var currentSchemaNode = currentBinding?.SchemaNode;
            var currentYamlNode  = currentBinding?.YamlNode;
            
            // A binding without a schema node, without a YAML node, or with no document binding
            // gets no diagnostic.
            if (currentSchemaNode == null ||
                currentYamlNode == null ||
                documentBinding == null)
            {
                _logger.Log(RSLogLevel.DEBUG, "SchemaStructureValidation EXIT | Reason=InvalidBinding");
                return null;
            }

            _logger.Log(RSLogLevel.DEBUG,
                $"[SchemaStructure] START | Line={currentYamlNode.Line} " +
                $"Variant={currentYamlNode.Variant} Raw='{currentYamlNode.RawText}' " +
                $"Schema={currentSchemaNode.Name} Structure={currentSchemaNode.StructureKind}");

            // -------------------------------------------------
            // DASH HANDLING
            // -------------------------------------------------
            if (currentYamlNode.Variant == YamlNodeVariant.DASH)
            {
                // This tests the YAML node's own children, not the binding's children, so a dash
                // with content that bound to nothing still passes.
                if (currentYamlNode.Children == null ||
                    currentYamlNode.Children.Count == 0)
                {
                    return Error(currentBinding, squiggle: true);
                }

                return null;
            }

            // Structure kinds other than these three fall through and return null. Mapping and
            // sequence mismatches are drawn with a squiggle, but a non-scalar node under a scalar
            // schema is reported without one.
            switch (currentSchemaNode.StructureKind)
            {
                // -------------------------------------------------
                case SchemaStructureKind.Mapping:
                    // VALID => key only
                    // VALID => key + REAL DESCENDANTS
                    if (YamlNodeSemantics.IsScalarLike(currentYamlNode))
                        return Error(currentBinding, squiggle: true);

                    break;
                
                // -------------------------------------------------
                case SchemaStructureKind.Sequence:
                    // VALID => key only
                    // VALID => key + REAL descendants
                    // VALID => key + dash + value
                    // VALID => key + dash + dash + VALUE
                    // VALID => key + dash + dash + REAL descendants
                    if (YamlNodeSemantics.IsScalarLike(currentYamlNode))
                        return Error(currentBinding, squiggle: true);

                    break;

                // -------------------------------------------------
                case SchemaStructureKind.Scalar:
                    // VALID => key + VALUE
                    
                    // Dash means structural entry
                    // Dash-owned descendants are VALID
                    if (!YamlNodeSemantics.IsScalarLike(currentYamlNode))
                        return Error(currentBinding, squiggle: false);

                    break;
            }

            return null;
        }

        /// <summary>
        /// The range prefers the key and falls back to the value range, unlike the other rules,
        /// which fall back to the structural range. Example: a sequence schema named "STEPS" gives
        /// the code parameters "STEPS" and "Sequence".
        /// </summary>
        private static ValidationDiagnostic Error(SchemaBinding currentBinding, bool squiggle = true)
        {
            var currentYamlNode = currentBinding.YamlNode;
            var range =
                YamlNodeSemantics.GetKeyRange(currentYamlNode) ??
                YamlNodeSemantics.GetValueRange(currentYamlNode);

            var issuePath = IssuePathBuilder.Build(currentBinding);

            return ValidationDiagnosticFactory.Create(
                ValidationSeverity.ERROR,
                ValidationCode.INVALID_STRUCTURE,
                new[]
                {
                    currentBinding.SchemaNode.Name,
                    currentBinding.SchemaNode.StructureKind.ToString()
                },
                issuePath,
                currentYamlNode,
                range,
                squiggle

            );
        }
    }
}
