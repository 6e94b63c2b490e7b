/*
 * Turns YAML text into a tree of per-line nodes without rejecting malformed input, reporting
 * indentation problems as diagnostics instead. Lines are split, padded so the cursor line exists,
 * normalized around the cursor, classified, and attached under the nearest shallower node through
 * a stack of open ancestors. Comment lines, and blank lines other than the cursor's, are dropped,
 * while the cursor line always yields a node as an insertion point. A dash line becomes a dash
 * node plus, when text follows, an inline node on the same line.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;
using SELDANOR.Framework.Common.Types.Interfaces;
using System.Collections.Generic;

namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class TolerantYamlParser
    : ITolerantYamlParser, IYamlParser
{
    private readonly IRSLogger _logger;
    /// <summary>
    /// Width of one nesting level in columns; a child must sit exactly this far right of its
    /// parent, and each tab counts as this many columns.
    /// </summary>
    private readonly int _indentUnit;
    private readonly IYamlNodeClassifier _classifier;

    public TolerantYamlParser(
        IRSLogger logger,
        int indentUnit,
        IYamlNodeClassifier classifier)
    {
        _logger = logger;
        _indentUnit = indentUnit;
        _classifier = classifier;
    }

    public ParseResult Parse(
        string yamlText)
    {
        // Line and column -1 mean no cursor, so no line is treated as the cursor line.
        return ParseInternal(
            yamlText ?? string.Empty,
            -1,
            -1);
    }

    public ParseResult Parse(
        string yamlText,
        Position cursor)
    {
        if (cursor == null)
            return Parse(yamlText);

        return ParseInternal(
            yamlText ?? string.Empty,
            cursor.Line,
            cursor.Character);
    }

    private ParseResult ParseInternal(
        string text,
        int cursorLine,
        int cursorColumn)
    {
        List<ValidationDiagnostic> diagnostics =
            new List<ValidationDiagnostic>();

        List<string> rawLines =
            SplitLinesPreserveEmptyTail(text);

        int originalLineCount =
            rawLines.Count;

        if (cursorLine >= 0 &&
            cursorLine >= rawLines.Count)
        {
            while (rawLines.Count <= cursorLine)
                rawLines.Add(string.Empty);
        }

        YamlNode virtualRoot =
            CreateRootNode();

        Stack<YamlNode> stack =
            new Stack<YamlNode>();

        stack.Push(virtualRoot);

        for (int i = 0; i < rawLines.Count; i++)
        {
            string raw =
                rawLines[i] ?? string.Empty;

            bool isCursorLine =
                i == cursorLine;

            bool isVirtual =
                isCursorLine &&
                cursorLine >= originalLineCount;

            string normalized =
                NormalizeLine(
                    raw,
                    isCursorLine,
                    cursorColumn);

            // A virtual line takes the cursor column as its indent, placing the insertion point
            // where the user is typing.
            int indent =
                isVirtual
                    ? cursorColumn
                    : CountLeadingIndent(normalized);

            string content =
                isVirtual
                    ? string.Empty
                    : StripIndent(normalized, normalized.Length - normalized.TrimStart(' ', '\t').Length);

            // The classifier sees only the content with no parent, so a bare identifier here
            // becomes a partial key rather than a value.
            YamlNodeVariant variant =
                isVirtual
                    ? YamlNodeVariant.EMPTY
                    : _classifier.Classify(
                        new YamlNode
                        {
                            RawText = content
                        });
                        
            // Comment lines never enter the tree and do not affect nesting.
            if (variant == YamlNodeVariant.COMMENT)
                continue;
                
            // Cursor-owned empty line must always be preserved as an
            // empty insertion point — never dropped like a generic EMPTY.
            bool keepEmpty =
                variant != YamlNodeVariant.EMPTY ||
                isCursorLine ||
                isVirtual;

            if (!keepEmpty)
            {
                continue;
            }
            if (isVirtual)
            {
                YamlNode virtualNode =
                    CreateNode(
                        i,
                        indent,
                        string.Empty,
                        YamlNodeVariant.EMPTY);

                AttachByIndent(
                    stack,
                    virtualNode,
                    diagnostics);
            }
            else if (variant == YamlNodeVariant.DASH)
            {
                YamlNode dashNode =
                    CreateNode(
                        i,
                        indent,
                        "-",
                        variant);

                AttachByIndent(
                    stack,
                    dashNode,
                    diagnostics);

                // Text after the dash is measured again: for "  - name: x" the dash is at indent 2
                // and one space follows, so the inline node gets indent 4.
                string after =
                    content.Length > 1
                        ? content.Substring(1)
                        : string.Empty;

                int afterSpaces =
                    CountLeadingIndent(after);

                string afterText =
                    after.TrimStart(' ', '\t');

                if (!string.IsNullOrWhiteSpace(afterText))
                {
                    // The temporary node has the dash as parent so the classifier turns a bare
                    // identifier after a dash into a VALUE.
                    YamlNode nested =
                        new YamlNode
                        {
                            RawText = afterText,
                            Parent = dashNode
                        };

                    YamlNodeVariant nestedVariant =
                        _classifier.Classify(nested);

                    YamlNode inlineNode =
                        new YamlNode
                        {
                            Line = i,
                            Indent = indent + 1 + afterSpaces,
                            RawText = afterText,
                            Parent = dashNode,
                            Children = new List<YamlNode>(),
                            Variant = nestedVariant
                        };

                    // In that example, with an indent unit of 2, AttachByIndent nests the inline
                    // node under the dash, and AttachChild resets its Parent to whatever the stack
                    // yields.
                    AttachByIndent(
                        stack,
                        inlineNode,
                        diagnostics);
                }
            }
            else
            {
                YamlNode node =
                    CreateNode(
                        i,
                        indent,
                        content,
                        variant);

                AttachByIndent(
                    stack,
                    node,
                    diagnostics);
            }
        }

        return new ParseResult
        {
            Root = virtualRoot,
            Diagnostics = diagnostics
        };
    }

    // --------------------------------------------------
    // Tree building + structural diagnostics
    // --------------------------------------------------

    private void AttachByIndent(
        Stack<YamlNode> stack,
        YamlNode node,
        List<ValidationDiagnostic> diagnostics)
    {
        // Pops every open node deeper than one unit above this node, never the root at the bottom.
        // Example with unit 2: a node at indent 3 wants parent indent 1, so with open nodes at -2,
        // 0 and 2 the one at 2 is popped and the node at 0 becomes parent.
        int desiredParentIndent =
            node.Indent - _indentUnit;

        while (stack.Count > 1 &&
               stack.Peek().Indent > desiredParentIndent)
        {
            stack.Pop();
        }

        YamlNode parent =
            stack.Peek();

        // A mismatch is reported as an error, but the node is still attached to the nearest
        // shallower open node so the tree stays complete.
        if (parent.Indent != desiredParentIndent)
        {
            diagnostics.Add(
                ValidationDiagnosticFactory.Create(
                    ValidationSeverity.ERROR,
                    ValidationCode.INVALID_INDENTATION,

                    new string[]
                    {
                        node.RawText,
                        _indentUnit.ToString()
                    },
                    null,
                    node,
                    ResolveIndentationAnchorRange(node),
                    true));
        }

        AttachChild(parent, node);

        // Each node, including a kept EMPTY cursor node, becomes the newest open ancestor for
        // deeper lines that follow.
        stack.Push(node);
    }

    private static void AttachChild(
        YamlNode parent,
        YamlNode child)
    {
        child.Parent = parent;

        parent.Children.Add(child);
    }

    private YamlNode CreateRootNode()
    {
        // An indent of minus one unit lets indent-0 lines attach to the root without a diagnostic;
        // Line -1 keeps the root out of any line lookup.
        return new YamlNode
        {
            Line = -1,
            Indent = -_indentUnit,
            RawText = string.Empty,
            Variant = YamlNodeVariant.KEY_COLON,
            Children = new List<YamlNode>()
        };
    }

    private static YamlNode CreateNode(
        int line,
        int indent,
        string raw,
        YamlNodeVariant variant)
    {
        return new YamlNode
        {
            Line = line,
            Indent = indent,
            RawText = raw ?? string.Empty,
            Variant = variant,
            Children = new List<YamlNode>()
        };
    }

    // --------------------------------------------------
    // Cursor-aware normalization
    // --------------------------------------------------

    private static string NormalizeLine(
        string raw,
        bool isCursorLine,
        int cursorColumn)
    {
        // Only the cursor line is changed, and only when a cursor column was given.
        if (!isCursorLine || cursorColumn < 0)
            return raw;

        // A blank cursor line becomes cursorColumn spaces, so its measured indent equals the
        // cursor column.
        if (string.IsNullOrWhiteSpace(raw))
            return new string(' ', cursorColumn);

        cursorColumn =
            Math.Min(
                cursorColumn,
                raw.Length);

        // If only whitespace follows the cursor, it is cut off, so "  key:   " with cursor 6
        // becomes "  key:"; any later non-whitespace leaves the line unchanged.
        for (int x = cursorColumn; x < raw.Length; x++)
        {
            if (!char.IsWhiteSpace(raw[x]))
                return raw;
        }

        return raw.Substring(0, cursorColumn);
    }

    private int CountLeadingIndent(string s)
    {
        if (string.IsNullOrEmpty(s))
            return 0;

        int indent = 0;

        foreach (char c in s)
        {
            if (c == ' ')
            {
                indent++;
                continue;
            }

            if (c == '\t')
            {
                // Each tab counts as a full indent unit. StripIndent is given the character count
                // of the indent instead, so a tab strips one character.
                indent += _indentUnit;
                continue;
            }

            break;
        }

        return indent;
    }

    private static string StripIndent(
        string s,
        int indent)
    {
        if (string.IsNullOrEmpty(s))
            return string.Empty;

        if (indent <= 0)
            return s;

        if (indent < s.Length)
            return s.Substring(indent);

        return string.Empty;
    }

    private static List<string> SplitLinesPreserveEmptyTail(
        string text)
    {
        List<string> lines =
            new List<string>();

        int start =
            0;

        for (int i = 0; i < text.Length; i++)
        {
            // Splits on LF and drops a CR just before it, so CRLF and LF text give the same lines.
            if (text[i] == '\n')
            {
                int len =
                    i - start;

                if (len > 0 && text[i - 1] == '\r')
                    len--;

                lines.Add(text.Substring(start, len));
                start = i + 1;
            }
        }

        // The text after the last LF is always added, so "a\n" gives "a" and an empty last line,
        // and empty text gives one empty line.
        lines.Add(
            start <= text.Length
                ? text.Substring(start)
                : string.Empty);

        return lines;
    }

    // --------------------------------------------------

    private static Range ResolveIndentationAnchorRange(YamlNode node)
    {
        if (node == null)
            return null;

        // The diagnostic anchors on the key when there is one, on the single dash column for a
        // dash, and otherwise on the node's structural range.
        Range keyRange =
            YamlNodeSemantics.GetKeyRange(node);

        if (keyRange != null)
            return keyRange;

        if (node.Variant == YamlNodeVariant.DASH)
        {
            return new Range(
                new Position(
                    node.Line,
                    node.Indent),

                new Position(
                    node.Line,
                    node.Indent + 1));
        }

        return YamlNodeSemantics.GetStructuralRange(node);
    }
}
