/*
 * Assigns a variant to one YAML line from its text and, for bare identifiers, from its parent's
 * variant. Rules run in a fixed order and the first match wins: blank, comment, dash, colon,
 * identifier, and everything else as a value. A null node counts as blank.
 */
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Classifies YAML lines by asking: "Why does this line exist?"
/// Answers with trivial domain intent.
/// </summary>
public sealed class YamlNodeClassifier : IYamlNodeClassifier
{
    private readonly IRSLogger _logger;

    public YamlNodeClassifier(IRSLogger logger)
    {
        _logger = logger;
    }

    public YamlNodeVariant Classify(YamlNode node)
    {
        _logger.Log(
            RSLogLevel.INFO,
            $"[Classifier] START | Line={node?.Line} Indent={node?.Indent} RawText='{node?.RawText}'");

        if (node == null)
        {
            _logger.Log(RSLogLevel.INFO, "[Classifier] Node is null → EmptyLine");
            return YamlNodeVariant.EMPTY;
        }

        string text =
            node.RawText ?? string.Empty;

        // Only spaces and tabs count as blank, and empty or null text is blank too.
        if (IsWhitespaceOnly(text))
        {
            _logger.Log(RSLogLevel.INFO, "[Classifier] Whitespace-only → EmptyLine");
            return YamlNodeVariant.EMPTY;
        }

        text =
            TrimStartIndent(text);

        if (text.Length > 0 && text[0] == '#')
        {
            _logger.Log(RSLogLevel.INFO, "[Classifier] Comment → CommentOnly");
            return YamlNodeVariant.COMMENT;
        }

        // Any text starting with a dash is a DASH, including "-5".
        if (text.Length > 0 && text[0] == '-')
        {
            _logger.Log(RSLogLevel.INFO, "[Classifier] Dash detected → Dash");
            return YamlNodeVariant.DASH;
        }

        if (TryFindColon(
                text,
                out bool hasValue))
        {
            YamlNodeVariant variant =
                hasValue
                    ? YamlNodeVariant.KEY_COLON_VALUE
                    : YamlNodeVariant.KEY_COLON;

            _logger.Log(RSLogLevel.INFO, $"[Classifier] → {variant}");
            return variant;
        }

        // Colon-free text made only of letters, digits and underscores, with at least one letter
        // and not true or false in any case, counts as an identifier.
        if (IsIdentifierLike(text))
        {
            // Important: DASH item containing a bare identifier is a VALUE, not a key
            if (node.Parent?.Variant == YamlNodeVariant.DASH)
            {
                _logger.Log(RSLogLevel.INFO, "[Classifier] Identifier under Dash → Value");
                return YamlNodeVariant.VALUE;
            }

            // Mapping key being typed WITHOUT colon yet (partial key)
            _logger.Log(RSLogLevel.INFO, "[Classifier] Identifier → KeyColon (partial mapping key)");
            return YamlNodeVariant.KEY_COLON;
        }

        // Everything else, such as "42", "True" or "my-key", is a VALUE.
        _logger.Log(RSLogLevel.INFO, "[Classifier] → Value");
        return YamlNodeVariant.VALUE;
    }

    // ---------------- helpers -------------------------------------------------

    private static bool IsWhitespaceOnly(string s)
    {
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c != ' ' && c != '\t')
                return false;
        }
        return true;
    }

    private static string TrimStartIndent(string s)
    {
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            if (c != ' ' && c != '\t')
                break;
            i++;
        }
        return i == 0 ? s : s.Substring(i);
    }

    private static bool TryFindColon(
        string text,
        out bool hasValue)
    {
        int colon =
            text.IndexOf(':');

        if (colon < 0)
        {
            hasValue =
                false;

            return false;
        }

        string after =
            text.Substring(colon + 1);

        // A colon followed by nothing, or only by spaces or tabs, means no value yet.
        hasValue =
            !IsWhitespaceOnly(after);

        return true;
    }

    private static bool IsIdentifierLike(string text)
    {
        if (text.Length == 0)
            return false;

        // Reject boolean literals — these are values, never mapping keys
        if (IsBooleanLiteral(text))
            return false;

        bool hasLetter = false;

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];

            if (char.IsLetter(c))
            {
                hasLetter = true;
                continue;
            }

            if (char.IsDigit(c))
                continue;

            if (c == '_')
                continue;

            return false;
        }

        // Text with digits and underscores but no letter is rejected, so "123" stays a value.
        return hasLetter;
    }

    private static bool IsBooleanLiteral(string text)
    {
        // Comparison ignores case, so "TRUE" and "False" are both kept from becoming keys.
        return string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(text, "false", StringComparison.OrdinalIgnoreCase);
    }
}
