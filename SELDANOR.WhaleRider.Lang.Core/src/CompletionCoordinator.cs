/*
 * Turns a bound YAML document and a cursor position into completion items. The cursor is first
 * resolved to a semantic context. A series of guards returns an empty result whenever the binding,
 * root node, context, bound schema node or semantic region is missing. Otherwise it computes the
 * anchor where the typed word begins, packs everything into a CompletionRequestContext and hands
 * it to one of three providers chosen by semantic region. Each step is traced through the debug
 * logger.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class CompletionCoordinator : ICompletionCoordinator
{
    private readonly IRSLogger _logger;
    private readonly ISemanticCursorContextResolver _semanticCursorContextResolver;
    /// <summary>
    /// The three providers share one interface type, so they are told apart only by constructor
    /// argument order: mapping key, value, sequence item.
    /// </summary>
    private readonly ICompletionProvider _mappingKeyInsertProvider;
    private readonly ICompletionProvider _valueProvider;
    private readonly ICompletionProvider _sequenceItemProvider;
    
    public CompletionCoordinator(
        IRSLogger logger,
        ISemanticCursorContextResolver semanticCursorContextResolver, 
        ICompletionProvider mappingKeyInsertProvider, 
        ICompletionProvider valueProvider,
        ICompletionProvider sequenceItemProvider)
    {
        _logger = logger;
        _semanticCursorContextResolver = semanticCursorContextResolver;
        _mappingKeyInsertProvider = mappingKeyInsertProvider;
        _valueProvider = valueProvider;
        _sequenceItemProvider = sequenceItemProvider;
    }
    
    public IEnumerable<CompletionItem> Complete(SchemaBindingContext bindingContext, Position cursor)
    {
        _logger.Log(RSLogLevel.Debug, $"[CC] START | Cursor=({cursor.Line},{cursor.Character})", false);

        if (bindingContext == null)
        {
            _logger.Log(RSLogLevel.Debug, "[CC] BindingResult is NULL → returning empty", false);
            return Enumerable.Empty<CompletionItem>();
        }

        if (bindingContext.Root?.YamlNode == null)
        {
            _logger.Log(RSLogLevel.Debug, "[CC] Root YamlNode is NULL → returning empty", false);
            return Enumerable.Empty<CompletionItem>();
        }

        _logger.Log(RSLogLevel.Debug, "[CC] Resolving SemanticCursorContext", false);

        var semanticCursorContext =
            _semanticCursorContextResolver.Resolve(bindingContext, cursor);

        if (semanticCursorContext == null)
        {
            _logger.Log(RSLogLevel.Debug, "[CC] SemanticCursorContextResolver returned NULL → returning empty", false);
            return Enumerable.Empty<CompletionItem>();
        }

        _logger.Log(
            RSLogLevel.Debug,
            $"[CC] Context resolved | " +
            $"Lexical={semanticCursorContext.LexicalRegion} " +
            $"Semantic={semanticCursorContext.SemanticRegion} " +
            $"Schema={semanticCursorContext.Binding?.SchemaNode?.Name ?? "NULL"} " +
            $"OwnerLine={semanticCursorContext.SemanticOwnerNode?.Line} " +
            $"CurrentNodeLine={semanticCursorContext.CurrentNode?.Line} " +
            $"Variant={semanticCursorContext.CurrentNode?.Variant}",
            false);

        // A context with no bound SchemaNode, or with a NONE region, yields nothing, so providers
        // are only reached with a schema-bound binding.
        if (semanticCursorContext.Binding?.SchemaNode == null)
        {
            _logger.Log(RSLogLevel.Debug, "[CC] No SchemaNode bound → returning empty", false);
            return Enumerable.Empty<CompletionItem>();
        }

        if (semanticCursorContext.SemanticRegion == SemanticRegion.NONE)
        {
            _logger.Log(RSLogLevel.Debug, "[CC] SemanticRegion=None → returning empty", false);
            return Enumerable.Empty<CompletionItem>();
        }
        
        _logger.Log(RSLogLevel.Debug, "[CC] Computing completion anchor", false);

        // The anchor is the start column of the identifier just left of the cursor, or the cursor
        // itself when there is none; a null CurrentNode also leaves the cursor as the anchor.
        var completionAnchor =
            ComputeCompletionAnchor(semanticCursorContext.CurrentNode, cursor);

        _logger.Log(
            RSLogLevel.Debug,
            $"[CC] CompletionAnchor=({completionAnchor.Line},{completionAnchor.Character})",
            false);

        var ctx = new CompletionRequestContext
        {
            Binding = semanticCursorContext.Binding,
            CurrentNode = semanticCursorContext.CurrentNode,
            SemanticOwnerNode = semanticCursorContext.SemanticOwnerNode,
            LexicalRegion = semanticCursorContext.LexicalRegion,
            SemanticRegion = semanticCursorContext.SemanticRegion,
            Cursor = cursor,
            CompletionAnchor = completionAnchor
        };

        _logger.Log(
            RSLogLevel.Debug,
            $"[CC] Dispatching completion | SemanticRegion={semanticCursorContext.SemanticRegion}",
            false);

        IEnumerable<CompletionItem> result;

        // Each of the three handled regions maps to exactly one provider; any other region value
        // yields an empty result.
        switch (semanticCursorContext.SemanticRegion)
        {
            case SemanticRegion.MAPPING_KEY:
                _logger.Log(RSLogLevel.Debug, "[CC] Using MappingKeyInsertProvider", false);
                result = _mappingKeyInsertProvider.Provide(ctx);
                break;
            case SemanticRegion.VALUE:
                _logger.Log(RSLogLevel.Debug, "[CC] Using ValueProvider", false);
                result = _valueProvider.Provide(ctx);
                break;
            case SemanticRegion.SEQUENCE_ITEM:
                _logger.Log(RSLogLevel.Debug, "[CC] Using SequenceItemProvider", false);
                result = _sequenceItemProvider.Provide(ctx);
                break;
            default:
                _logger.Log(RSLogLevel.Debug, "[CC] Unsupported SemanticRegion → returning empty", false);
                result = Enumerable.Empty<CompletionItem>();
                break;
        }

        // Materializing once means a lazy provider sequence is enumerated a single time, and a
        // null return from a provider becomes an empty list.
        var items = result?.ToList() ?? new List<CompletionItem>();

        _logger.Log(
            RSLogLevel.Debug,
            $"[CC] Completion produced {items.Count} items",
            false);

        if (items.Count > 0)
        {
            _logger.Log(
                RSLogLevel.Debug,
                $"[CC] Completion labels: " +
                string.Join(", ", items.Select(x => x.Label)),
                false);
        }

        return items;
    }
    
    /// <summary>
    /// Walks back from the cursor over letters, digits and '_' in the node's RawText, which begins
    /// at the node's Indent column. For "max_lo" at Indent 2 with the cursor at 8 the anchor is
    /// (node.Line, 2).
    /// </summary>
    private static Position ComputeCompletionAnchor(
        YamlNode node,
        Position cursor)
    {
        // With no node there is no text to scan, so the cursor is the anchor.
        if (node == null)
            return cursor;

        var text = node.RawText ?? string.Empty;
        // Empty or missing RawText likewise leaves the cursor unchanged.
        if (text.Length == 0)
            return cursor;

        // Clamp cursor to line length
        var caret = Math.Min(cursor.Character - node.Indent, text.Length) - 1;

        // Walk backwards over identifier characters
        var start = caret;
        // caret is the RawText index of the character just before the cursor: the column minus
        // Indent, clamped to the text length, minus one. A cursor at or left of Indent makes caret
        // negative, so the loop never runs and the cursor is returned.
        var sawIdentifier = false;

        // Either break leaves start on the separator's index, or the scan reaches -1 at the
        // beginning of RawText.
        while (start >= 0)
        {
            var c = text[start];

            // Stop at YAML semantic separators
            if (c == ':' || char.IsWhiteSpace(c))
                break;

            // Stop at any non-identifier char (hard boundary)
            if (!(char.IsLetterOrDigit(c) || c == '_'))
                break;

            sawIdentifier = true;
            start--;
        }

        // Nothing identifier-like to anchor on
        if (!sawIdentifier)
            return cursor;

        // start + 1 is the first identifier character. For "key: val" at Indent 4 with the cursor
        // at 12, caret is 7, the scan stops at the space at index 4, and the anchor is (node.Line,
        // 9). The line comes from the node, not from the cursor.
        return new Position(node.Line, node.Indent + start + 1);
    }
}
