/*
 * Maps an owning node and a cursor position to the lexical region the cursor is in, so callers
 * know whether a key, a value or a new line is being typed. Checks run in a fixed order and the
 * first match returns: null node, empty text, cursor left of the indent, empty node, partial key,
 * colon-based regions, dash, and otherwise NONE.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class LexicalRegionDetector : ILexicalRegionDetector
{
    private readonly IRSLogger _logger;

    public LexicalRegionDetector(IRSLogger logger)
    {
        _logger = logger;
    }

    public LexicalRegion Detect(YamlNode node, Position cursor)
    {
        _logger.Log(
            RSLogLevel.INFO,
            "LexicalRegionDetector.Detect START | " +
            $"Line={cursor.Line} Col={cursor.Character} | " +
            $"NodeLine={node?.Line} Indent={node?.Indent} Variant={node?.Variant}");

        if (node == null)
        {
            return LexicalRegion.NONE;
        }

        string raw =
            node.RawText ?? string.Empty;

        // Empty RawText, as on the parser's virtual or blank cursor line, reports EMPTY_LINE
        // before any column is compared.
        if (raw.Length == 0)
        {
            _logger.Log(RSLogLevel.INFO, "LexicalRegionDetector → EmptyLine");
            return LexicalRegion.EMPTY_LINE;
        }

        // 1. Cursor is before indentation → line start
        if (cursor.Character < node.Indent)
        {
            _logger.Log(RSLogLevel.INFO, "LexicalRegionDetector → LineStart");
            return LexicalRegion.LINE_START;
        }

        // 1b. Substitute empty line at cursor's indentation — treated as line start
        if (node.Variant == YamlNodeVariant.EMPTY &&
            cursor.Character >= node.Indent)
        {
            _logger.Log(RSLogLevel.INFO, "LexicalRegionDetector → LineStart (empty indented line)");
            return LexicalRegion.LINE_START;
        }

        // 2. Partial mapping key without colon → key being typed (e.g. "   stat")
        if (node.Variant == YamlNodeVariant.KEY_COLON &&
            raw.TrimStart().IndexOf(':') < 0)
        {
            // Example: RawText "stat" is classified KEY_COLON without a colon, so any cursor at or
            // past its indent is on the key.
            _logger.Log(RSLogLevel.INFO, "LexicalRegionDetector → KeyToken (partial mapping key)");
            return LexicalRegion.KEY_TOKEN;
        }

        // 3. Colon present → key token, after value or after colon
        int colonColumn =
            raw
                .TrimStart()
                .IndexOf(':');

        if (colonColumn >= 0)
        {
            // colonColumn is an index into the trimmed text, so adding Indent turns it into a line
            // column; with Indent 4 and "name: x" the colon is at column 8.
            int absoluteColon =
                node.Indent + colonColumn;

            // The colon column itself still counts as the key, so column 8 gives KEY_TOKEN and
            // column 9 moves on.
            if (cursor.Character <= absoluteColon)
            {
                _logger.Log(RSLogLevel.INFO, "LexicalRegionDetector → KeyToken");
                return LexicalRegion.KEY_TOKEN;
            }

            Range valueRange =
                YamlNodeSemantics.GetValueRange(node);

            // Only a cursor past the value's last character is AFTER_VALUE; with no value range,
            // or inside it, the cursor is AFTER_COLON.
            if (valueRange != null &&
                cursor.Character > valueRange.End.Character)
            {
                _logger.Log(RSLogLevel.INFO, "LexicalRegionDetector → AfterValue");
                return LexicalRegion.AFTER_VALUE;
            }

            _logger.Log(RSLogLevel.INFO, "LexicalRegionDetector → AfterColon");
            return LexicalRegion.AFTER_COLON;
        }

        // 4. Dash-only
        if (node.Variant == YamlNodeVariant.DASH)
        {
            _logger.Log(RSLogLevel.INFO, "LexicalRegionDetector → Dash");
            return LexicalRegion.DASH;
        }

        _logger.Log(RSLogLevel.INFO, "LexicalRegionDetector → None | No matching lexical rule");
        return LexicalRegion.NONE;
    }
}
