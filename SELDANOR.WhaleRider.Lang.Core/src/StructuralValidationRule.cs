/*
 * Checks the shape of a YAML node against its schema binding, in the STRUCTURAL pass. Validate
 * runs an ordered series of checks and returns the first hit: sequence items under a non-sequence
 * parent, repeated keys among the node's children, bindings left unresolved or invalid, keys with
 * no schema node, and mismatches between scalar and mapping or sequence. Every result is built by
 * CreateDiagnostic. ResolveRange points key-related codes at the key span and all other codes at
 * the node's structural span.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Lang.Core.Expression;
using SELDANOR.WhaleRider.Types;
using SELDANOR.WhaleRider.Types.Schema;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace SELDANOR.WhaleRider.Lang.Core
{    
    public sealed class StructuralValidationRule : IValidationRule
    {
        private readonly IRSLogger _logger;        

        public ValidationPass Pass => ValidationPass.STRUCTURAL;
        public StructuralValidationRule(IRSLogger logger)
        {
            _logger = logger;
        }

        public ValidationDiagnostic? Validate(SchemaBinding currentBinding, SchemaBinding documentBinding)
        {
            _logger.Log(RSLogLevel.TRACE, $"[StructuralValidation] ENTER | Rule={this.Pass}");
            var documentSchemaNode = documentBinding?.SchemaNode;
            var currentSchemaNode = currentBinding?.SchemaNode;
            var currentYamlNode = currentBinding?.YamlNode;

            // A missing schema node on the current binding is let through here, because the
            // unknown-key check further down reports exactly that case.
            if (documentSchemaNode == null || currentYamlNode == null)
            {
                _logger.Log(RSLogLevel.TRACE, "StructuralValidation EXIT | Reason=InvalidBinding");
                return null;
            }

            _logger.Log(RSLogLevel.TRACE,
                        $"[StructuralValidation] INSPECT | Rule={Pass} " +
                        $"Line={currentYamlNode.Line} " +
                        $"Variant={currentYamlNode.Variant} " +
                        $"RawText='{currentYamlNode.RawText}' " +
                        $"Schema={currentSchemaNode?.Name ?? "NULL"} " +
                        $"SchemaKind={currentSchemaNode?.StructureKind} " +
                        $"BindingState={currentBinding?.State}");

            // ---------------------------------------------------------
            // SEQUENCE ITEM
            // ---------------------------------------------------------

            if (VariantUtils.IsSequenceItem(currentYamlNode!))
            {
                // A dash item is valid only when the parent binding's schema is a sequence. The
                // parameters are the dash and the parent's schema name, which may be null. A
                // correctly placed item returns null at once and skips every later check.
                if (currentBinding!.Parent?.SchemaNode?.StructureKind != SchemaStructureKind.SEQUENCE)
                {
                    return CreateDiagnostic(
                                      code: ValidationCode.INVALID_SEQUENCE_USAGE,
                                      codeParams: [
                                        '-'.ToString(),
                                        currentBinding!.Parent?.SchemaNode?.Name,
                                      ],
                                      currentBinding: currentBinding);
                }
                return null;
            }

            // ---------------------------------------------------------
            // DUPLICATE MAPPING KEYS
            // ---------------------------------------------------------

            var duplicateKey = FindDuplicateMappingKey(currentYamlNode);

            if (duplicateKey != null)
            {
                return CreateDiagnostic(
                                    code: ValidationCode.DUPLICATE_KEY,
                                    codeParams: [duplicateKey],
                                    currentBinding: currentBinding);
            }

            // ---------------------------------------------------------
            // MISSING VARIANT
            // ---------------------------------------------------------

            if (currentBinding!.State == SchemaBindingState.UNRESOLVED ||
                currentBinding!.State == SchemaBindingState.INVALID)
            {                
                // This runs before the unknown-key check, so an unresolved or invalid binding is
                // reported as a missing variant even when it also lacks a schema node.
                YamlNodeSemantics.TryGetKey(currentBinding.YamlNode, out var nodeKey);
                return CreateDiagnostic(
                             code: ValidationCode.MISSING_VARIANT_SELECTION,
                             codeParams: [nodeKey],
                             currentBinding: currentBinding);
            }

            // ---------------------------------------------------------
            // UNKNOWN KEY
            // ---------------------------------------------------------

            if (currentSchemaNode == null)
            {                                
                // When the node has no key, its raw text is used instead, so the message still
                // shows what was written.
                string key = YamlNodeSemantics.TryGetKey(currentYamlNode, out var actualKey)
                                ? actualKey!
                                : currentYamlNode.RawText;
                                
                return CreateDiagnostic(
                                    code: ValidationCode.UNKNOWN_KEY,
                                    codeParams: [key],
                                    currentBinding: currentBinding);
            }

            // ---------------------------------------------------------
            // INVALID STRUCTURE
            // ---------------------------------------------------------

            if (VariantUtils.IsScalar(currentYamlNode))
            {
                // The document has a plain scalar where the schema wants a mapping or sequence;
                // the parameters name the field and the expected structure kind.
                if (currentSchemaNode.StructureKind == SchemaStructureKind.MAPPING ||
                    currentSchemaNode.StructureKind == SchemaStructureKind.SEQUENCE)
                {
                    return CreateDiagnostic(
                                    code:ValidationCode.INVALID_STRUCTURE,
                                    codeParams: [ 
                                                    currentSchemaNode.Name, 
                                                    currentSchemaNode.StructureKind.ToString()
                                                ],
                                    currentBinding: currentBinding);
                }
            }

            // The reverse case: the schema wants a scalar, but the node has resolved to a variant
            // and holds children.
            if (currentSchemaNode.StructureKind == SchemaStructureKind.SCALAR)
            {   
                if (IsCompletedMappingUsedAsScalar(currentYamlNode))
                {
                    return CreateDiagnostic(
                                      code: ValidationCode.INVALID_STRUCTURE,
                                      codeParams: [
                                        currentSchemaNode.Name,
                                        currentSchemaNode.StructureKind.ToString()
                                      ],
                                      currentBinding: currentBinding);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first key seen a second time among the node's direct children, in document
        /// order; children without a key are skipped. HashSet compares ordinally and
        /// case-sensitively, so Name and name are distinct. Example: keys A, B, A return A, and a
        /// node with fewer than two children returns null at once.
        /// </summary>
        private static string? FindDuplicateMappingKey(YamlNode node)
        {
            if (node?.Children == null ||
                node.Children.Count < 2)
            {
                return null;
            }

            var seenKeys = new HashSet<string>();

            foreach (var child in node.Children)
            {                
                if (!YamlNodeSemantics.TryGetKey(child, out var key))
                {
                    continue;
                }

                if (!seenKeys.Add(key))
                {
                    return key;
                }
            }

            return null;
        }

        /// <summary>
        /// A node is flagged only when a variant was resolved and it has at least one child; an
        /// unresolved node, or one without children, is not flagged.
        /// </summary>
        private static bool IsCompletedMappingUsedAsScalar(
            YamlNode yamlNode)
        {
            if (yamlNode == null)
            {
                return false;
            }

            // No variant resolved
            if (yamlNode.Variant == YamlNodeVariant.NONE)
            {
                return false;
            }

            return yamlNode.Children?.Count > 0;
        }        

        /// <summary>
        /// Every diagnostic from this rule has ERROR severity; its range depends on the code,
        /// through ResolveRange.
        /// </summary>
        private static ValidationDiagnostic? CreateDiagnostic(
                                                ValidationCode code,
                                                string[] codeParams,                                                
                                                SchemaBinding? currentBinding,
                                                bool squiggle = true)
        {
            var currentYamlNode = currentBinding!.YamlNode;

            var range = ResolveRange(code, currentYamlNode);
            var issuePath = IssuePathBuilder.Build(currentBinding);

            return  ValidationDiagnosticFactory
                    .Create(
                        severity: ValidationSeverity.ERROR,
                        code: code,
                        codeParams: codeParams,
                        issuePath: issuePath,
                        node: currentYamlNode,
                        range: range,
                        squiggle: true);
        }        

        /// <summary>
        /// Example: for DUPLICATE_KEY the squiggle covers just the key text when a key range
        /// exists, and otherwise the whole node. INVALID_STRUCTURE and INVALID_SEQUENCE_USAGE
        /// always get the structural range. A null node gives a null range.
        /// </summary>
        private static Range? ResolveRange(
                        ValidationCode code,
                        YamlNode? node)
        {
            if (node == null)
            {
                return null;
            }

            // Prefer key spans for key-specific semantic issues
            if (code is ValidationCode.DUPLICATE_KEY or
                ValidationCode.UNKNOWN_KEY or
                ValidationCode.MISSING_VARIANT_SELECTION)
            {
                return YamlNodeSemantics.GetKeyRange(node)
                    ?? YamlNodeSemantics.GetStructuralRange(node);
            }

            // Otherwise full structural range
            return YamlNodeSemantics.GetStructuralRange(node);
        }
    }
}
