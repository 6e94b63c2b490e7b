using System.Collections.Generic;

namespace SELDANOR.WhaleRider.Lang.Core
{
    /// <summary>
    /// The result of binding a YAML document to its schema.
    /// </summary>
    public sealed record SchemaBindingContext
    {
        /// <summary>
        /// The binding of the document root.
        /// </summary>
        public SchemaBinding Root { get; init; }

        /// <summary>
        /// Bindings indexed by their source line.
        /// </summary>
        public IReadOnlyDictionary<int, IReadOnlyList<SchemaBinding>> ByLine { get; init; }
    }
}
