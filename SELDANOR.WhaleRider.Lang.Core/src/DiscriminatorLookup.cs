using System.Collections.Generic;

namespace SELDANOR.WhaleRider.Lang.Core
{
    /// <summary>
    /// Shared helper for locating discriminator values within sibling-based YAML structures.
    /// </summary>
    internal static class DiscriminatorLookup
    {
        /// <summary>
        /// Attempts to locate a discriminator scalar value by searching a sibling scope for a key
        /// whose name matches the specified discriminator field.
        /// This helper enforces that only direct siblings are considered and performs no traversal
        /// outside the supplied structural context.
        /// </summary>
        /// <param name="siblings">
        /// Ordered collection of structurally equivalent sibling nodes to search. Each node must
        /// represent a key/value or key/list pair. The sequence order defines evaluation order.
        /// </param>
        /// <param name="discriminatorFieldName">
        /// Name of the discriminator key to locate within the supplied siblings. Must match exactly
        /// the key name declared in the YAML structure.
        /// </param>
        /// <param name="value">
        /// When this method returns <c>true</c>, contains the resolved scalar discriminator value.
        /// When this method returns <c>false</c>, the value is undefined and set to <c>null</c>.
        /// </param>
        /// <returns>
        /// <c>true</c> if a matching discriminator key with a scalar value was found within the
        /// specified siblings; otherwise <c>false</c>.
        /// </returns>
        public static bool TryReadFromSiblings(
            IReadOnlyList<YamlNode> siblings,
            string discriminatorFieldName,
            out string value)
        {
            value = null;

            if (siblings == null)
            {
                return false;
            }

            // Returns the first sibling whose key matches exactly, with case sensitivity, and
            // whose value is a scalar. A matching key with a non-scalar value is skipped and the
            // search carries on. Null entries are left to TryGetKey.
            foreach (YamlNode sibling in siblings)
            {
                if (YamlNodeSemantics.TryGetKey(sibling, out string siblingKey) &&
                    siblingKey == discriminatorFieldName &&
                    YamlNodeSemantics.TryGetScalarValue(sibling, out string siblingValue))
                {
                    value = siblingValue;
                    return true;
                }
            }

            return false;
        }
    }
}
