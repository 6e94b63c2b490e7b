/*
 * Picks the single YAML node that owns the cursor from all nodes the locator returns for the
 * cursor's line. Rules run in a fixed order and the first match returns: an empty line, then the
 * deepest node whose value range holds the cursor column, then a sequence dash the cursor is on or
 * before, then a lone node, and finally the deepest node on the line. A null root, or a line with
 * no nodes, gives null.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Determines which YAML node "owns" the cursor.
/// Semantic responsibility only — no parsing, no schema emitter logic.
/// </summary>
public sealed class CursorSyntaxResolver : ICursorSyntaxResolver
{
    private readonly IRSLogger _logger;
    private readonly IYamlNodeLocator _nodeLocator;

    public CursorSyntaxResolver(
        IRSLogger logger,
        IYamlNodeLocator nodeLocator)
    {
        _logger = logger;
        _nodeLocator = nodeLocator;
    }

    public YamlNode Resolve(
        YamlNode documentRoot,
        Position cursor)
    {
        _logger.Log(
            RSLogLevel.INFO,
            $"CursorSyntaxResolver.Resolve | " +
            $"Line={cursor.Line} " +
            $"Col={cursor.Character}");

        if (documentRoot == null)
            return null;

        // Every node whose Line equals the cursor line, in depth-first order, so a dash line
        // yields both the dash and its inline node.
        IReadOnlyList<YamlNode> nodes =
            _nodeLocator.Locate(documentRoot, cursor.Line);

        if (nodes == null || nodes.Count == 0)
            return null;

        _logger.Log(
            RSLogLevel.INFO,
            "CursorSyntaxResolver.Resolve | NodesOnLine=" +
            string.Join(", ", nodes.Select(n => n.Variant.ToString())));

        // -------------------------------------------------
        // 1. Empty line always wins semantic ownership
        // -------------------------------------------------
        YamlNode empty =
            nodes.FirstOrDefault(n =>
                n.Variant == YamlNodeVariant.EMPTY);

        // An EMPTY node is on the cursor line when the parser kept the cursor's blank or virtual
        // line. It returns before any column test.
        if (empty != null)
        {
            _logger.Log(
                RSLogLevel.INFO,
                "CursorSyntaxResolver.Resolve | EmptyLine owns cursor");

            return empty;
        }

        // -------------------------------------------------
        // 2. Prefer strict value ownership
        // -------------------------------------------------
        foreach (YamlNode n in
                 nodes.OrderByDescending(n => n.Indent))
        {
            // The deepest indent is tested first, so an inline item after a dash wins over the
            // dash, and ties keep locator order because OrderByDescending is stable. Both range
            // ends are inclusive, so a cursor just after the last value character still matches.
            Range valueRange =
                YamlNodeSemantics.GetValueRange(n);

            if (valueRange == null)
                continue;

            if (cursor.Character >= valueRange.Start.Character
                && cursor.Character <= valueRange.End.Character)
            {
                _logger.Log(
                    RSLogLevel.INFO,
                    $"CursorSyntaxResolver.Resolve | " +
                    $"Cursor owned by node: {n.Variant}");

                return n; // immediate match, no further evaluation needed
            }
        }

        // -------------------------------------------------
        // 3. Sequence dash ownership (cursor before or ON the dash)
        // -------------------------------------------------
        YamlNode dash =
            nodes.FirstOrDefault(n =>
                n.Variant == YamlNodeVariant.DASH);

        if (dash != null)
        {
            // Example: a dash at indent 2 gives slot 3, so cursor columns 0 to 3 select the dash
            // and column 4 falls through.
            int dashSlot =
                dash.Indent + 1; // "- " occupies [indent .. indent+1]

            if (cursor.Character <= dashSlot)
            {
                _logger.Log(
                    RSLogLevel.INFO,
                    "CursorSyntaxResolver.Resolve | Cursor on dash → DashOnly");

                return dash;
            }
        }

        // -------------------------------------------------
        // 4. Single-node fallback
        // -------------------------------------------------
        if (nodes.Count == 1)
        {
            YamlNode node =
                nodes[0];

            // A lone VALUE under a KEY_COLON hands ownership to its key node.
            if (node.Variant == YamlNodeVariant.VALUE &&
                node.Parent != null &&
                node.Parent.Variant == YamlNodeVariant.KEY_COLON)
            {
                return node.Parent;
            }

            return node;
        }

        // -------------------------------------------------
        // 5. Deterministic last-resort fallback
        // -------------------------------------------------
        return
            nodes
                .OrderByDescending(n => n.Indent)
                .First();
    }
}
