
using System.Collections.Generic;

namespace SELDANOR.WhaleRider.Lang.Core
{
    /// <summary>
    /// Represents a structural join between:
    /// - a YAML expression node (concrete syntax)
    /// - a SchemaNode (abstract contract)
    ///
    /// A SchemaBinding always wraps a YamlNode.
    /// The YamlNode provides concrete syntax.
    /// The SchemaNode provides semantic meaning.
    /// This binding first establishes node-to-schema alignment only.
    /// Deeper structural validation may later refine its products.
    /// </summary>
    public sealed record SchemaBinding
    {
        /// <summary>
        /// The concrete YAML node.
        /// </summary>
        public required YamlNode YamlNode { get; init; }

        /// <summary>
        /// The semantic schema node this YAML element aligns with.
        /// </summary>
        public required SchemaNode SchemaNode { get; init; }

        /// <summary>
        /// Parent schema binding (if any)
        /// </summary>
        public required SchemaBinding? Parent { get; init; }

        /// <summary>
        /// Each SchemaBinding corresponds exactly to one YamlNode child.
        /// </summary>
        public required IReadOnlyList<SchemaBinding> Children { get; init; }

        /// <summary>
        /// RESOLVED when schema ownership is singular and resolved.
        /// UNRESOLVED or INVALID when ownership could not be determined.
        /// </summary>
        public required SchemaBindingState State { get; init; }

        /// <summary>
        /// The discriminator-selected variant under the parent schema context, if any.
        /// </summary>
        public required SchemaNode? ActiveVariant { get; init; }
    }
}
