/*
 * Produces filtered, capped completion lists for YAML text at a cursor. The text is parsed with
 * the cursor position, bound against the schema for the document kind, and passed to the
 * completion coordinator. The resulting items are then narrowed by the identifier prefix already
 * typed before the cursor. Optional budgets cap how many items come back: one applies when nothing
 * is typed yet, the other while a prefix is being typed. The URI overload reads the text from the
 * document store and infers the kind before delegating.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Contracts;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class CompletionService: ICompletionService
{
    private readonly IRSLogger _logger;
    private readonly DocumentStore _documents;
    private readonly ISchemaRootProvider _schemaRootProvider;
    private readonly ITolerantYamlParser _parser;
    private readonly ISchemaBinder _schemaBinder;
    private readonly ICompletionCoordinator _completionCoordinator;
    /// <summary>
    /// A null budget means no cap in that case.
    /// </summary>
    private readonly int? _completionInitialBudget;
    private readonly int? _completionIntentBudget;

    public CompletionService(
        IRSLogger logger, 
        DocumentStore documents,
        ISchemaRootProvider schemaRootProvider,
        ITolerantYamlParser parser,
        ISchemaBinder schemaBinder,
        ICompletionCoordinator completionCoordinator,
        int? completionInitialBudget = null,
        int? completionIntentBudget = null
    )
    {
        _logger = logger;
        _documents = documents;
        _schemaRootProvider = schemaRootProvider;
        _parser = parser;
        _schemaBinder = schemaBinder;
        _completionCoordinator = completionCoordinator;
        _completionInitialBudget = completionInitialBudget;
        _completionIntentBudget = completionIntentBudget;
    }
    
    public IEnumerable<CompletionItem> GetCompletions(
        DocumentKind documentKind,
        string yaml,
        Position position)
    {
        var contractRoot = _schemaRootProvider.GetGlobalRoot();
        // The schema child is looked up by the enum's ToString name.
        var schemaRoot = contractRoot.Children[documentKind.ToString()];
        
        if (schemaRoot == null)
            return Array.Empty<CompletionItem>();
        
        // Parse YAML
        var parserResult = _parser.Parse(yaml, position);

        // Abort completion if YAML is structurally unsound
        if (parserResult.Diagnostics.Any(d =>
                d.Severity == ValidationSeverity.ERROR &&
                d.Code == ValidationCode.INVALID_INDENTATION))
        {
            // Only an ERROR coded INVALID_INDENTATION aborts here; other parse errors still let
            // completion go on with the partial tree.
            return Array.Empty<CompletionItem>();
        }
        
        var yamlRoot = parserResult?.Root;
        if (yamlRoot == null)
            return Array.Empty<CompletionItem>();
        
        // Bind schema
        var binderResult = _schemaBinder.Bind(yamlRoot, schemaRoot);
        if (binderResult?.Root == null)
            return Array.Empty<CompletionItem>();
        
        // The items are collected once so the count check and the filter below work on the same
        // list.
        var semanticItems = _completionCoordinator
            .Complete(binderResult, position)
            .ToList();
        
        // EARLY EXIT: no semantic completions → nothing to filter
        if (semanticItems.Count == 0)
            return semanticItems;
        
        // The prefix is taken from the raw text, separately from the anchor the coordinator
        // computed.
        var prefix = ExtractPrefix(yaml, position);
        
        // CASE 1: New item / empty clause → initial budget
        if (prefix.Length == 0)
        {
            // With nothing typed, as right after "key: ", the first N items are returned in
            // coordinator order, where N is the initial budget.
            return _completionInitialBudget is null
                ? semanticItems
                : semanticItems.Take(_completionInitialBudget.Value);
        }
        
        // CASE 2: User is typing → semantic filter + intent budget
        var filtered = semanticItems.Where(i =>
            (i.FilterText ?? i.Label)
            .StartsWith(prefix, StringComparison.OrdinalIgnoreCase));

        // Matching uses FilterText and falls back to Label, ignoring case: prefix "ma" keeps
        // "max_lots" and "Market" but drops "name". The result is lazy and is evaluated when the
        // caller enumerates it.
        return _completionIntentBudget is null
            ? filtered
            : filtered.Take(_completionIntentBudget.Value);
       
    }
    
    public IEnumerable<CompletionItem> GetCompletions(
        Uri uri,
        Position position)
    {
        // Empty or missing stored text, and a URI whose kind resolves to null, both return an
        // empty list before any parsing.
        var text = _documents.Get(uri);
        if (string.IsNullOrEmpty(text))
            return Array.Empty<CompletionItem>();
        
        var documentKind = SchemaRootProvider
            .ResolveKind(DocumentUri.From(uri));
        
        if (documentKind == null)
            return Array.Empty<CompletionItem>();
        
        return GetCompletions(documentKind.Value, text, position);
    }

    /// <summary>
    /// Splits on '\n' and walks left from the clamped caret over letters, digits and '_'. For the
    /// line "  max_lo" at character 8 the prefix is "max_lo". A line index past the end, or a
    /// separator just left of the caret, gives "".
    /// </summary>
    private static string ExtractPrefix(string text, Position position)
    {
        var lines = text.Split('\n');
        if (position.Line >= lines.Length)
            return string.Empty;

        var line = lines[position.Line];
        var caret = Math.Min(position.Character, line.Length);

        // Walk backwards over identifier characters only
        var start = caret;
        while (start > 0 && IsIdentifierChar(line[start - 1]))
            start--;

        return line.Substring(start, caret - start);
    }

    private static bool IsIdentifierChar(char c)
        => char.IsLetterOrDigit(c) || c == '_';
}
