/*
 * Collects the mapping key names defined by an owner node and by its direct children, so callers
 * can see which keys already exist at that level. A null owner gives an empty set; the set drops
 * duplicates using case-sensitive string comparison.
 */
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class YamlKeyExtractor : IYamlKeyExtractor
{
    private readonly IRSLogger _logger;

    public YamlKeyExtractor(IRSLogger logger)
    {
        _logger = logger;
    }

    public IReadOnlyCollection<string> Extract(YamlNode owner)
    {
        _logger.Log(
            RSLogLevel.INFO,
            "YamlKeyExtractor.Extract START | " +
            $"OwnerLine={owner?.Line} | " +
            $"OwnerIndent={owner?.Indent}");

        HashSet<string> keys =
            new HashSet<string>();

        if (owner == null)
        {
            _logger.Log(RSLogLevel.INFO, "YamlKeyExtractor.Extract END | Owner=NULL | KeyCount=0");
            return keys;
        }

        // Inline owner (e.g. "    a:" at EOF where parser creates a single node)
        if (owner.Variant == YamlNodeVariant.KEY_COLON ||
            owner.Variant == YamlNodeVariant.KEY_COLON_VALUE)
        {
            // The owner's own key is included when the owner is itself a mapping line.
            _logger.Log(RSLogLevel.INFO,
                $"YamlKeyExtractor INLINE | " +
                $"Variant={owner.Variant} | RawText='{owner.RawText}'");

            TryExtractKey(owner.RawText, keys);
        }

        // Only direct children are scanned, not deeper descendants, and a null Children list is
        // treated as empty.
        foreach (YamlNode child in owner.Children ?? new List<YamlNode>())
        {
            if (child.Variant == YamlNodeVariant.KEY_COLON ||
                child.Variant == YamlNodeVariant.KEY_COLON_VALUE)
            {
                _logger.Log(
                    RSLogLevel.INFO,
                    "YamlKeyExtractor CHILD | " +
                    $"Line={child.Line} | " +
                    $"Indent={child.Indent} | " +
                    $"RawText='{child.RawText}'");

                TryExtractKey(child.RawText, keys);
            }
        }

        _logger.Log(RSLogLevel.INFO, $"YamlKeyExtractor.Extract END | KeyCount={keys.Count}");
        return keys;
    }

    private static void TryExtractKey(
        string rawText,
        HashSet<string> keys)
    {
        if (string.IsNullOrWhiteSpace(rawText))
            return;

        string line =
            rawText.TrimStart();

        int colon =
            line.IndexOf(':');

        // The key is the trimmed text before the first colon, so "  name: a:b" gives "name". A
        // colon at position 0, or a partial key with no colon, adds nothing.
        if (colon > 0)
        {
            string key =
                line
                    .Substring(0, colon)
                    .Trim();

            keys.Add(key);
        }
    }
}
