/*
 * Works out which identifiers an expression may use at a YAML location by dispatching on the name
 * of the bound schema node. Identifiers come from two sources. One is the measurement fields of a
 * data domain, reported by TypeUtilities and mapped to value kinds from their CLR types. The other
 * is the names declared under INDICATORS or SIGNALS sections of the current YAML document, found
 * by climbing to the root and walking down. Domains are looked up only when the binding's parent
 * schema node is INDICATORS_ITEM, and the injected domain resolver decides them from that parent
 * binding. Each call rebuilds its lists from the live tree and keeps nothing between calls.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Utils;

namespace SELDANOR.WhaleRider.Lang.Core
{
    /// <summary>
    /// A resolved identifier that may appear in an expression.
    /// Represents either a measurement field (e.g. CANDLE.OPEN)
    /// or an indicator/signal name (e.g. EMA_FAST).
    /// </summary>
    public sealed class ExpressionIdentifier
    {
        /// <summary>
        /// Name as it appears in YAML and expression text (upper-case, e.g. "OPEN", "EMA_FAST").
        /// </summary>
        public string Name { get; init; }

        /// <summary>
        /// Optional human-readable description shown in the completion panel.
        /// </summary>
        public string? Description { get; init; }

        /// <summary>
        /// The value kind of this identifier, used to filter operators.
        /// </summary>
        public ExpressionValueKind ValueKind { get; init; }

        /// <summary>
        /// For ENUM kind, the set of valid string values (e.g. Direction: "ENTRY_LONG", "EXIT_SHORT").
        /// </summary>
        public IReadOnlyCollection<string>? AllowedValues { get; init; }
    }

    // ─────────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Resolves the set of valid identifiers at a given cursor position by inspecting
    /// the schema binding and the live YAML node tree.
    ///
    /// By schema node name:
    ///
    ///   FILTER                  → measurement fields of the indicator's data domain
    ///   MEASUREMENT             → numeric measurement fields of the indicator's data domain,
    ///                             or, for the indicator domain, the defined indicators
    ///                             except the current one
    ///   IS                      → defined indicators (numeric)
    ///   IF                      → defined signals (boolean)
    ///   FREEZE_INDICATORS_ITEM  → defined indicators
    /// </summary>
    public sealed class ExpressionIdentifierResolver : IExpressionIdentifierResolver
    {
        private readonly IRSLogger _logger;
        /// <summary>
        /// Maps an INDICATORS_ITEM binding to its data domain; only the FILTER and MEASUREMENT
        /// paths use it.
        /// </summary>
        private readonly IIndicatorDomainResolver _domainResolver;

        public ExpressionIdentifierResolver(
            IRSLogger logger,
            IIndicatorDomainResolver domainResolver)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _domainResolver =
                domainResolver ??
                throw new ArgumentNullException(nameof(domainResolver));
        }

        // ─────────────────────────────────────────────────────────────────────

        public IReadOnlyCollection<ExpressionIdentifier> Resolve(
            SchemaBinding binding,
            YamlNode semanticOwnerNode)
        {
            // A missing binding or schema node gives an empty array instead of an exception.
            if (binding?.SchemaNode == null)
            {
                _logger.Log(
                    RSLogLevel.DEBUG,
                    "ExpressionIdentifierResolver.Resolve | No schema binding → empty");

                return Array.Empty<ExpressionIdentifier>();
            }

            var schemaNode =
                binding.SchemaNode;

            _logger.Log(
                RSLogLevel.DEBUG,
                "ExpressionIdentifierResolver.Resolve START | SchemaNode=" +
                schemaNode.Name);

            // The switch compares names ordinally and case-sensitively; any other schema node gets
            // an empty collection.
            var result =
                schemaNode.Name switch
                {
                    "FILTER" =>
                        ResolveFilterIdentifiers(binding),

                    "MEASUREMENT" =>
                        ResolveMeasurementIdentifiers(
                            binding,
                            semanticOwnerNode),

                    "IS" =>
                        ResolveIsIdentifiers(binding),

                    "IF" =>
                        ResolveIfIdentifiers(binding),

                    "FREEZE_INDICATORS_ITEM" =>
                        ResolveFreezeIdentifiers(binding),

                    _ =>
                        []
                };

            _logger.Log(
                RSLogLevel.DEBUG,
                $"ExpressionIdentifierResolver.Resolve END | Count={result.Count}");

            return result;
        }

        // ─────────────────────────────────────────────────────────────────────
        // MEASUREMENT
        // Indicator domain → defined indicators except the current one.
        // Other domains → numeric measurement fields.
        // ─────────────────────────────────────────────────────────────────────

        private IReadOnlyCollection<ExpressionIdentifier>
            ResolveMeasurementIdentifiers(
            SchemaBinding binding,
            YamlNode semanticOwnerNode)
        {
            // Null covers two cases: a binding outside an indicator item, or a domain that the
            // resolver could not determine.
            var domain = ResolveIndicatorDomain(binding);

            if (domain == null)
            {
                return Array.Empty<ExpressionIdentifier>();
            }

            // Outside the DERIVED domain, fields are mapped first and then filtered, so enum,
            // boolean, string and unknown-typed fields are dropped and only numeric ones remain.
            if (domain != Types.Definitions.DataDomain.DERIVED)
            {
                return TypeUtilities
                    .GetMeasurementFields(domain.Value)
                    .Select(f => CreateIdentifier(f.Name, f.Type, f.Description))
                    .Where(x => x.ValueKind == ExpressionValueKind.NUMERIC)
                    .ToList();
            }

            // In the DERIVED domain, other indicators act as the inputs, and their names are
            // gathered from the whole document rather than only the current section.
            var names = GetDefinedIndicatorNames(binding.YamlNode);

            var current =
                ResolveCurrentIndicatorName(semanticOwnerNode);

            // The current indicator is excluded case-insensitively. For example, with EMA_FAST and
            // EMA_SLOW defined and the owner named ema_fast, only EMA_SLOW remains. When no name
            // is found, current is null and nothing is excluded.
            return names
                .Where(n => !string.Equals(
                    n,
                    current,
                    StringComparison.OrdinalIgnoreCase))
                .Select(ToNumeric)
                .ToList();
        }

        // ─────────────────────────────────────────────────────────────────────
        // FREEZE_INDICATORS_ITEM
        // Plain indicator list.
        // ─────────────────────────────────────────────────────────────────────

        private IReadOnlyCollection<ExpressionIdentifier>
            ResolveFreezeIdentifiers(SchemaBinding binding)
        {
            // There is no domain check, and the kind is UNKNOWN, so these identifiers carry no
            // type for filtering operators.
            return GetDefinedIndicatorNames(binding.YamlNode)
                .Select(name => new ExpressionIdentifier
                {
                    Name = name,
                    ValueKind = ExpressionValueKind.UNKNOWN
                })
                .ToList();
        }

        // ─────────────────────────────────────────────────────────────────────
        // FILTER
        // ─────────────────────────────────────────────────────────────────────

        private IReadOnlyCollection<ExpressionIdentifier>
            ResolveFilterIdentifiers(SchemaBinding binding)
        {
            var domain =
                ResolveIndicatorDomain(binding);

            if (domain == null)
            {
                return Array.Empty<ExpressionIdentifier>();
            }

            // Unlike MEASUREMENT, this keeps fields of every value kind, with their descriptions
            // and, for enums, the allowed names.
            return TypeUtilities
                .GetMeasurementFields(domain.Value)
                .Select(f => CreateIdentifier(f.Name, f.Type, f.Description))
                .ToList();
        }

        // ─────────────────────────────────────────────────────────────────────
        // IS
        // ─────────────────────────────────────────────────────────────────────

        private IReadOnlyCollection<ExpressionIdentifier>
            ResolveIsIdentifiers(SchemaBinding binding)
        {
            // Every defined indicator is included, the one being edited as well, each typed as
            // numeric.
            return GetDefinedIndicatorNames(binding.YamlNode)
                .Select(ToNumeric)
                .ToList();
        }

        // ─────────────────────────────────────────────────────────────────────
        // IF
        // ─────────────────────────────────────────────────────────────────────

        private IReadOnlyCollection<ExpressionIdentifier>
            ResolveIfIdentifiers(SchemaBinding binding)
        {
            // Names from SIGNALS sections, each typed as boolean.
            return GetDefinedSignalNames(binding.YamlNode)
                .Select(ToBoolean)
                .ToList();
        }

        // ─────────────────────────────────────────────────────────────────────
        // Shared helpers
        // ─────────────────────────────────────────────────────────────────────

        private Types.Definitions.DataDomain? ResolveIndicatorDomain(
            SchemaBinding binding)
        {
            // IsIndicatorFieldBinding has already confirmed that Parent is non-null, which the !
            // on the next call relies on.
            if (!IsIndicatorFieldBinding(binding))
            {
                return null;
            }

            return _domainResolver.Resolve(
                binding.Parent!);
        }

        private static bool IsIndicatorFieldBinding(
            SchemaBinding binding)
        {
            if (binding?.Parent == null)
                return false;

            // Compares a possibly null name ordinally; a parent with no schema node fails the
            // match.
            return string.Equals(
                binding.Parent.SchemaNode?.Name,
                "INDICATORS_ITEM",
                StringComparison.Ordinal);
        }

        private static string? ResolveCurrentIndicatorName(
            YamlNode? node)
        {
            // Starts at the owner node itself and climbs upward, returning the nearest NAME
            // scalar; a null node, or no NAME on any ancestor, gives null.
            while (node != null)
            {
                var nameNode =
                    YamlNodeSemantics.GetMappingChild(
                        node,
                        "NAME");

                if (nameNode != null &&
                    YamlNodeSemantics.TryGetScalarValue(
                        nameNode,
                        out var value))
                {
                    return value;
                }

                node = node.Parent;
            }

            return null;
        }

        private static IReadOnlyCollection<string>
            GetDefinedIndicatorNames(
                YamlNode? node)
        {
            // Climbing to the root first means indicators declared anywhere in the document are
            // found, wherever the binding's node sits.
            var root =
                GetDocumentRoot(node);

            return CollectNames(
                root,
                "INDICATORS");
        }

        private static IReadOnlyCollection<string>
            GetDefinedSignalNames(
                YamlNode? node)
        {
            var root =
                GetDocumentRoot(node);

            return CollectNames(
                root,
                "SIGNALS");
        }

        private static YamlNode? GetDocumentRoot(YamlNode? node)
        {
            // Returns the topmost ancestor, the node itself when it has no parent, or null for
            // null input.
            while (node?.Parent != null)
            {
                node = node.Parent;
            }

            return node;
        }

        private static IReadOnlyCollection<string>
            CollectNames(
                YamlNode? root,
                string sectionKey)
        {
            // The HashSet drops repeated names with its default case-sensitive comparer, so "EMA"
            // and "ema" both survive; the list built from it has no guaranteed order.
            var result =
                new HashSet<string>();

            CollectNamesRecursive(
                root,
                sectionKey,
                result);

            return result.ToList();
        }

        private static void CollectNamesRecursive(
            YamlNode? node,
            string sectionKey,
            HashSet<string> result)
        {
            if (node == null)
            {
                return;
            }

            // The section key is matched ignoring case. Once a matching node is found, its
            // children are read and the walk goes no deeper below it, but sibling branches are
            // still searched, so several matching sections merge into one set.
            if (YamlNodeSemantics.TryGetKey(
                    node,
                    out var key) &&
                string.Equals(
                    key,
                    sectionKey,
                    StringComparison.OrdinalIgnoreCase))
            {
                foreach (var child in
                    node.Children ?? Enumerable.Empty<YamlNode>())
                {
                    // A child may be a plain scalar entry or a mapping; for a mapping, the scalar
                    // of its NAME child is used instead.
                    if (!YamlNodeSemantics.TryGetScalarValue(
                            child,
                            out var value))
                    {
                        YamlNodeSemantics.TryGetScalarValue(
                            YamlNodeSemantics.GetMappingChild(
                                child,
                                "NAME"),
                            out value);
                    }

                    // Entries without a usable name are skipped.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        result.Add(value);
                    }
                }

                return;
            }

            foreach (var child in
                node.Children ?? Enumerable.Empty<YamlNode>())
            {
                CollectNamesRecursive(
                    child,
                    sectionKey,
                    result);
            }
        }

        private static ExpressionValueKind ToValueKind(
            Type type)
        {
            // Nullable types are judged by their underlying type; for example, int? becomes int
            // and maps to NUMERIC.
            var underlying =
                Nullable.GetUnderlyingType(type) ?? type;

            // Enum is tested before the numeric checks, so enum fields come out as ENUM whatever
            // TypeUnwrap reports for them.
            if (underlying.IsEnum)
            {
                return ExpressionValueKind.ENUM;
            }

            if (underlying == typeof(bool))
            {
                return ExpressionValueKind.BOOLEAN;
            }

            if (TypeUnwrap.IsInteger(underlying) ||
                TypeUnwrap.IsFloat(underlying))
            {
                return ExpressionValueKind.NUMERIC;
            }

            if (underlying == typeof(string))
            {
                return ExpressionValueKind.STRING;
            }

            // Types that match none of the tests fall back to UNKNOWN.
            return ExpressionValueKind.UNKNOWN;
        }

        private static ExpressionIdentifier CreateIdentifier(
            string name,
            Type type,
            string? description)
        {
            // Unwrapped here as well because Enum.GetNames needs the enum type itself, not
            // Nullable<T>.
            var underlying =
                Nullable.GetUnderlyingType(type) ?? type;

            var kind =
                ToValueKind(underlying);

            return new ExpressionIdentifier
            {
                Name = name,
                Description = description,
                ValueKind = kind,

                AllowedValues =
                    kind == ExpressionValueKind.ENUM
                        ? Enum.GetNames(underlying).ToList()
                        : null
            };
        }

        private static ExpressionIdentifier ToNumeric(
            string name)
        {
            // Names declared in YAML carry no description or allowed values; only the kind is set.
            return new ExpressionIdentifier
            {
                Name = name,
                ValueKind = ExpressionValueKind.NUMERIC
            };
        }

        private static ExpressionIdentifier ToBoolean(
            string name)
        {
            return new ExpressionIdentifier
            {
                Name = name,
                ValueKind = ExpressionValueKind.BOOLEAN
            };
        }
    }
}
