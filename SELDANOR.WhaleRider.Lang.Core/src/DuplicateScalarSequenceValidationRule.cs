/*
 * Scans the items of a sequence binding in order and reports the first scalar value that appears
 * twice. A binding is skipped unless it has a schema node, a YAML node and at least one child, and
 * its schema is a SEQUENCE. Each item's single child is read as a scalar and trimmed. Empty values
 * are skipped, and the rest go into a set. The first value the set already holds ends the scan
 * with one DUPLICATE_VALUE error on that child.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Lang.Core
{    
    /// <summary>
    /// Flags the first repeated scalar value in a sequence. Comparison is ordinal after trimming,
    /// so "a" and " a " count as duplicates, while "A" and "a" do not.
    /// </summary>
    public sealed class DuplicateScalarSequenceValidationRule : IValidationRule
    {
        private readonly IRSLogger _logger;
        public ValidationPass Pass => ValidationPass.VALUE;
        public DuplicateScalarSequenceValidationRule(IRSLogger logger)
        {
            _logger = logger;
        }

        public ValidationDiagnostic? Validate(
            SchemaBinding currentBinding,
            SchemaBinding documentBinding)
        {            
            // documentBinding is only checked for a schema node; nothing else from it is used
            // here.
            var documentSchemaNode = documentBinding?.SchemaNode;
            var currentSchemaNode = currentBinding?.SchemaNode;
            var currentYamlNode = currentBinding?.YamlNode;

            if (documentSchemaNode == null ||
                currentSchemaNode == null ||
                currentYamlNode == null)
            {
                _logger.Log(RSLogLevel.TRACE, "DuplicateScalarSequenceValidation EXIT | Reason=InvalidBinding");
                return null;
            }

            // Runs on the sequence binding itself, not on its items.
            var sequenceItems =
                currentBinding!.Children;

            // Empty sequences return here, before the structure-kind check and without any trace
            // log.
            if (sequenceItems == null ||
                sequenceItems.Count == 0)
            {
                return null;
            }

            // ---------------------------------------------------------
            // SEQUENCES ONLY
            // ---------------------------------------------------------

            if (currentSchemaNode.StructureKind != SchemaStructureKind.SEQUENCE)
            {
                // Mapping bindings and scalar bindings with children end here, so only SEQUENCE
                // schemas are scanned.
                return null;
            }            

            _logger.Log(
                RSLogLevel.TRACE,
                "[DuplicateScalarSequenceValidation] START | " +
                $"ItemCount={sequenceItems.Count}");

            // The default string comparer is ordinal and case-sensitive. The set lives for one
            // call, so values in two different sequences are never compared.
            var seenValues = new HashSet<string>();

            foreach (var item in sequenceItems)
            {
                // Sequence items are represented as SchemaBindings.
                // Their semantic content is in child multiplicity.
                if (item.Children == null || item.Children.Count != 1)
                {
                    // Items with no child or with several children are skipped and never take part
                    // in the comparison.
                    continue;
                }

                var firstChild = item.Children[0]    ;
                var yamlNode = firstChild.YamlNode;

                if (yamlNode == null)
                {
                    continue;
                }

                // Current implementation intentionally considers
                // scalar sequences only.
                if (!YamlNodeSemantics.TryGetScalarValue(
                        yamlNode,
                        out var rawValue))
                {
                    continue;
                }

                // Whitespace-only values become empty and are dropped by the next check, so blank
                // items never count as duplicates.
                rawValue = rawValue?.Trim();
                if (string.IsNullOrEmpty(rawValue))
                {
                    continue;
                }

                // Add returns false only for a value already present. For the items a, b, a, the
                // third Add fails and the third item is reported.
                if (seenValues.Add(rawValue))
                {
                    continue;
                }

                _logger.Log(
                    RSLogLevel.TRACE,
                    "[DuplicateScalarSequenceValidation] DUPLICATE | " +
                    $"Value='{rawValue}' Line={yamlNode.Line}");

                // The reported item is the second occurrence; the first one keeps no diagnostic.
                var issuePath = IssuePathBuilder.Build(firstChild);

                // When the value has no range, the node's structural range is underlined instead.
                var range =
                    YamlNodeSemantics.GetValueRange(yamlNode)
                    ?? YamlNodeSemantics.GetStructuralRange(yamlNode);

                return ValidationDiagnosticFactory
                            .Create(
                                severity: ValidationSeverity.ERROR,
                                code: ValidationCode.DUPLICATE_VALUE,
                                codeParams: [rawValue ?? string.Empty],
                                issuePath: issuePath,
                                node: yamlNode,
                                range: range,
                                squiggle: true);
            }

            // This is reached when every value is distinct or skipped. Each call returns at most
            // one diagnostic per sequence.
            return null;
        }
    }
}
