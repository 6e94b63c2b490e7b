/*
 * Extension methods that read keys, values and LSP ranges from the raw text of single YAML nodes
 * and from their direct children. Text is split at the first colon, keys and values are trimmed,
 * and columns are found by adding the node's Indent to offsets inside RawText. All ranges
 * therefore assume RawText starts at column Indent on the node's Line. A null node gives false,
 * null or an empty result.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace SELDANOR.WhaleRider.Lang.Core;

public static class YamlNodeSemantics
{
    public static bool IsScalarLike(this YamlNode node)
    {
        if (node is null)
            return false;

        // Besides nodes that VariantUtils.IsScalar accepts, key-value lines and bare VALUE nodes
        // also count as scalar-like.
        return VariantUtils.IsScalar(node)
            || node.Variant == YamlNodeVariant.KEY_COLON_VALUE
            || node.Variant == YamlNodeVariant.VALUE;
    }

    public static bool TryGetScalarValue(this YamlNode node, out string value)
    {
        // On a false return value stays null, except for a key-value line with a blank tail after
        // the colon, where it is empty.
        value = null;

        var raw = node?.RawText;
        if (string.IsNullOrWhiteSpace(raw))
            return false;

        // Key + value: take the text after the first colon
        if (node.Variant == YamlNodeVariant.KEY_COLON_VALUE)
        {
            var idx = raw.IndexOf(':');
            if (idx < 0 || idx + 1 >= raw.Length)
                return false;

            value = raw.Substring(idx + 1).Trim();
            return value.Length > 0;
        }

        // True scalar nodes
        if (VariantUtils.IsScalar(node)
            || node.Variant == YamlNodeVariant.VALUE)
        {
            value = raw.Trim();
            return value.Length > 0;
        }

        return false;
    }

    public static string GetRawValueTextAfterColon(this YamlNode node)
    {
        if (node?.RawText == null)
            return string.Empty;

        if (node.Variant != YamlNodeVariant.KEY_COLON_VALUE)
            return string.Empty;

        var raw = node.RawText;
        var idx = raw.IndexOf(':');

        if (idx < 0 || idx + 1 >= raw.Length)
            return string.Empty;

        // Returned untrimmed: "key: a " gives " a ", and a line ending at the colon gives an empty
        // string.
        return raw.Substring(idx + 1);
    }

    public static bool TryGetScalarSequenceItems(
        this YamlNode sequenceContainer,
        out List<YamlNode> scalarValueNodes)
    {
        scalarValueNodes = null;

        if (sequenceContainer?.Children is null || sequenceContainer.Children.Count == 0)
            return false;

        // must be the mapping key that owns the sequence
        if (sequenceContainer.Variant != YamlNodeVariant.MAPPING_KEY)
            return false;

        // Only a MAPPING_KEY node with children qualifies; each DASH child adds at most one node,
        // and children of other variants are skipped.
        var results = new List<YamlNode>();

        foreach (var child in sequenceContainer.Children)
        {
            // we only care about dash items
            if (child.Variant != YamlNodeVariant.DASH)
                continue;

            // each dash may have children
            // within each dash child, take the first scalar child
            if (child.Children is null)
                continue;

            TryGetScalarChildren(child.Children, results);
        }

        // When no dash held a scalar, the out list stays null and false is returned instead of an
        // empty list.
        if (results.Count == 0)
            return false;

        scalarValueNodes = results;
        return true;

        static void TryGetScalarChildren(
            IEnumerable<YamlNode> scalarNodes,
            List<YamlNode> results)
        {
            foreach (var scalarChild in scalarNodes)
            {
                if (VariantUtils.IsScalar(scalarChild))
                {
                    results.Add(scalarChild);
                    // Returning here keeps only the first scalar child of each dash, so later
                    // scalars under the same dash are ignored.
                    return;
                }
            }
        }
    }

    public static IReadOnlyList<string> GetExistingScalarValuesInSequence(
       this YamlNode sequenceNode)
    {
        if (sequenceNode?.Children is null)
            return Array.Empty<string>();

        var values = new List<string>();

        foreach (var item in sequenceNode.Children)
        {
            if (item.Children is null || item.Children.Count == 0)
                continue;

            // Unlike TryGetScalarSequenceItems, children are not filtered by variant and only the
            // first grandchild is tried. If that grandchild is not scalar-like, the item is
            // skipped even when a later child holds a scalar.
            var first = item.Children[0];

            if (first.IsScalarLike() &&
                first.TryGetScalarValue(out var value) &&
                !string.IsNullOrWhiteSpace(value))
            {
                values.Add(value);
            }
        }

        return values;
    }

    public static bool TryGetKey(this YamlNode node, out string key)
    {
        key = null;

        if (node?.RawText == null)
            return false;

        var raw = node.RawText;
        var idx = raw.IndexOf(':');

        if (idx < 0)
            return false;

        // Any node containing a colon yields a key, whatever its variant: "  Name : x" gives
        // "Name", while ": x" gives an empty key and false.
        key = raw.Substring(0, idx).Trim();
        return key.Length > 0;
    }

    /// <summary>
    /// Returns the absolute LSP range of the key in a mapping node:
    /// `key:` or `  key: value`
    /// Excludes indentation and excludes the colon.
    /// </summary>
    public static Range GetKeyRange(this YamlNode node)
    {
        if (node?.RawText == null)
            return null;

        if (node.Variant != YamlNodeVariant.KEY_COLON_VALUE &&
            node.Variant != YamlNodeVariant.MAPPING_KEY)
            return null;

        string raw = node.RawText;

        // Normalize away leading whitespace to compute true key offset
        string trimmed = raw.TrimStart();
        // Example: Indent 4 and RawText "  name: x" give trimOffset 2 and colonIdx 4, so the key
        // spans columns 6 to 10, excluding the colon.
        int trimOffset = raw.Length - trimmed.Length;

        int colonIdx = trimmed.IndexOf(':');
        // A colon at the start of the trimmed text means an empty key, so no range is returned.
        if (colonIdx <= 0)
            return null;

        int keyStart = node.Indent + trimOffset;
        int keyEnd = keyStart + colonIdx; // exclusive

        return new Range(
            new Position(node.Line, keyStart),
            new Position(node.Line, keyEnd)
        );
    }

    /// <summary>
    /// Returns the absolute LSP range of the value:
    ///  - `key: value` → excludes the colon and leading whitespace
    ///  - `value` → just the scalar value
    ///  - excludes trailing whitespace
    /// </summary>
    public static Range GetValueRange(this YamlNode node)
    {
        if (node?.RawText == null)
            return null;

        string raw = node.RawText;

        // Case 1: KEY_COLON_VALUE → take everything after the first ":"
        if (node.Variant == YamlNodeVariant.KEY_COLON_VALUE)
        {
            int colonIdx = raw.IndexOf(':');
            if (colonIdx < 0)
                return null;

            // Example: Indent 2 and RawText "key:  abc  " put the colon at 3, skip spaces to 6 and
            // trim the end to 9, giving columns 8 to 11.
            int valueStart = colonIdx + 1;

            // Skip leading whitespace
            while (valueStart < raw.Length && char.IsWhiteSpace(raw[valueStart]))
                valueStart++;

            if (valueStart >= raw.Length)
                return null;

            int valueEnd = raw.Length;

            // Trim trailing whitespace
            while (valueEnd > valueStart && char.IsWhiteSpace(raw[valueEnd - 1]))
                valueEnd--;

            if (valueEnd <= valueStart)
                return null;

            return new Range(
                new Position(node.Line, node.Indent + valueStart),
                new Position(node.Line, node.Indent + valueEnd)
            );
        }

        // Case 2: scalar node (e.g. "myVariable")
        if (VariantUtils.IsScalar(node))
        {
            // Skip leading indentation
            string trimmed = raw.TrimStart();
            int indentOffset = raw.Length - trimmed.Length;

            // Skip trailing whitespace
            int endTrimmed = trimmed.Length;
            while (endTrimmed > 0 && char.IsWhiteSpace(trimmed[endTrimmed - 1]))
                endTrimmed--;

            if (endTrimmed <= 0)
                return null;

            // Leading whitespace shifts the start and trailing whitespace is cut from the end, so
            // " abc " at Indent 0 spans columns 1 to 4.
            int start = node.Indent + indentOffset;
            int end = start + endTrimmed;

            return new Range(
                new Position(node.Line, start),
                new Position(node.Line, end)
            );
        }

        // Nodes that are neither KEY_COLON_VALUE nor accepted by VariantUtils.IsScalar have no
        // value range.
        return null;
    }

    public static Range GetStructuralRange(this YamlNode node)
    {
        if (node?.RawText == null)
            return null;

        string raw = node.RawText;
        if (raw.Length == 0)
            return null;

        // Unlike the key and value ranges, this span covers all of RawText, including leading and
        // trailing whitespace.
        return new Range(
            new Position(node.Line, node.Indent),
            new Position(node.Line, node.Indent + raw.Length)
        );

    }

    public static YamlNode GetMappingChild(this YamlNode mapping, string key)
    {
        if (mapping?.Children == null || key == null)
            return null;

        foreach (var child in mapping.Children)
        {
            // Keys are compared case-insensitively and the first match wins; children without a
            // colon never match.
            if (child.TryGetKey(out var childKey)
                && string.Equals(childKey, key, StringComparison.OrdinalIgnoreCase))
            {
                return child;
            }
        }

        return null;
    }
}
