/*
 * Reports the first repeated NAME value among the items of the INDICATORS section, then of the
 * SIGNALS section, in the SEMANTIC pass. Validate acts only when called with the document root as
 * the current binding. It finds each section by a depth-first search of the binding tree and hands
 * it to ValidateUniqueNamesInSection, which scans the section's items in order. At most one
 * diagnostic comes back: an indicator duplicate is returned before signals are examined, and null
 * means no duplicate was found.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.WhaleRider.Lang.Core
{    
    public sealed class DuplicateNameValidationRule : IValidationRule
    {
        private readonly IRSLogger _logger;
        public ValidationPass Pass => ValidationPass.SEMANTIC;
        public DuplicateNameValidationRule(IRSLogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// The rule walks whole sections itself, so it does its work once per document: any call
        /// whose current binding is not the very same object as the document binding returns null.
        /// When both arguments are null, ReferenceEquals is true and the null check below ends the
        /// call.
        /// </summary>
        public ValidationDiagnostic? Validate(SchemaBinding currentBinding, SchemaBinding documentBinding)
        {            
            if (!ReferenceEquals(currentBinding, documentBinding))
            {
                _logger.Log(RSLogLevel.TRACE, "[DuplicateNameValidation] SKIP | Reason=NotDocumentRoot");
                return null;
            }            
            if (documentBinding == null)
            {
                _logger.Log(RSLogLevel.TRACE, "[DuplicateNameValidation] EXIT | Reason=NullDocumentBinding");
                return null;
            }

            _logger.Log(RSLogLevel.TRACE, "[DuplicateNameValidation] ENTER | Rule=Semantic");

            // ---------------------------------------------------------
            // VALIDATE INDICATOR SECTION
            // ---------------------------------------------------------

            var indicatorSection = FindSectionBinding(
                documentBinding,
                "INDICATORS");            

            if (indicatorSection != null)
            {
                _logger.Log(
                    RSLogLevel.TRACE,
                    $"[DuplicateNameValidation] Section FOUND | INDICATORS | Items={indicatorSection.Children?.Count ?? 0}");

                // A duplicate indicator ends validation here, so a duplicate signal in the same
                // document is only reported once the indicators have no repeats.
                var issue = ValidateUniqueNamesInSection(
                    indicatorSection,
                    "indicator");

                if (issue != null)
                {
                    return issue;
                }
            }

            // ---------------------------------------------------------
            // VALIDATE SIGNAL SECTION
            // ---------------------------------------------------------

            var signalSection = FindSectionBinding(
                documentBinding,
                "SIGNALS");            

            if (signalSection != null)
            {
                _logger.Log(
                    RSLogLevel.TRACE,
                    $"[DuplicateNameValidation] Section FOUND | SIGNALS | Items={signalSection.Children?.Count ?? 0}");

                var issue = ValidateUniqueNamesInSection(
                    signalSection,
                    "signal");

                if (issue != null)
                {
                    return issue;
                }
            }

            _logger.Log(RSLogLevel.TRACE, "[DuplicateNameValidation] EXIT | NoViolation");
            return null;
        }

        /// <summary>
        /// Each child binding of the section is one item, and its name is the first grandchild
        /// whose schema node is named NAME (ordinal match). Items with no such binding, no YAML
        /// node, a non-scalar value or a blank value are skipped and never count toward duplicates.
        /// Names are compared as read, without trimming, ordinally and case-sensitively, so RSI and
        /// rsi differ. Example: items named RSI, EMA, RSI give a diagnostic on the third item with
        /// parameter RSI; the first occurrence is not flagged.
        /// </summary>
        private ValidationDiagnostic? ValidateUniqueNamesInSection(SchemaBinding sectionBinding, string entityLabel)
        {
            var children = sectionBinding.Children;

            if (children == null || children.Count == 0)
            {
                _logger.Log(RSLogLevel.TRACE, "[DuplicateNameValidation] Section empty | Entity=" + entityLabel);
                return null;
            }

            var seenNames = new Dictionary<string, SchemaBinding>();

            // ---------------------------------------------------------
            // EXTRACT NAMES
            // ---------------------------------------------------------

            for (int k = 0; k < children.Count; k++)
            {
                var item = children[k];

                // INDICATOR -> NAME
                var nameBinding = item.Children?.FirstOrDefault(
                    b => string.Equals(
                        b.SchemaNode?.Name,
                        "NAME",
                        StringComparison.Ordinal));

                if (nameBinding?.YamlNode == null)
                {
                    continue;
                }

                if (!YamlNodeSemantics.TryGetScalarValue(
                        nameBinding.YamlNode,
                        out var rawName))
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(rawName))
                {
                    continue;
                }
                
                // ---------------------------------------------------------
                // DUPLICATE CHECK
                // ---------------------------------------------------------

                if (seenNames.ContainsKey(rawName))
                {
                    _logger.Log(
                        RSLogLevel.ERROR,
                        $"[DuplicateNameValidation] ISSUE | Duplicate {entityLabel} '{rawName}'");

                    // The issue path and the squiggle range point at the later item and its NAME
                    // value, not at the earlier item that used the name first.
                    var issuePath = IssuePathBuilder.Build(item);                    
                    var range = YamlNodeSemantics.GetValueRange(nameBinding.YamlNode);

                    return ValidationDiagnosticFactory.Create(
                                severity: ValidationSeverity.ERROR,
                                code: ValidationCode.DUPLICATE_NAME,
                                codeParams: [rawName],
                                issuePath: issuePath,
                                node: nameBinding.YamlNode,
                                range: range,
                                squiggle: true);
                }

                seenNames[rawName] = item;
            }

            return null;
        }

        /// <summary>
        /// Pre-order depth-first search: the node itself is tested before its children, and
        /// children are searched in order. The first binding whose schema node name equals
        /// sectionName ordinally wins, at whatever depth. Returns null when nothing matches or root
        /// is null.
        /// </summary>
        private static SchemaBinding? FindSectionBinding(
            SchemaBinding root,
            string sectionName)
        {
            if (root == null)
            {
                return null;
            }

            // Match direct section binding.
            if (string.Equals(
                    root.SchemaNode?.Name,
                    sectionName,
                    StringComparison.Ordinal))
            {
                return root;
            }

            if (root.Children == null)
            {
                return null;
            }            

            foreach (var child in root.Children)
            {
                var resolved = FindSectionBinding(
                    child,
                    sectionName);

                if (resolved != null)
                {
                    return resolved;
                }
            }

            return null;
        }
    }
}
