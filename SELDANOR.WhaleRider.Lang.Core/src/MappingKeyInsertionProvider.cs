/*
 * Offers the YAML keys that may still be added to the mapping at the cursor as LSP completion
 * items. Provide reads the schema node bound at the cursor and drops keys the owning node already
 * holds or that don't match the partly typed key. It orders the rest by precedence, then name, and
 * builds insert text suited to a scalar or a nested value. For the node named INDICATORS_ITEM, the
 * candidate keys come from the indicator field resolver instead of the schema's children.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class MappingKeyInsertionProvider : ICompletionProvider
{
    private readonly IRSLogger _logger;
    private readonly IYamlKeyExtractor _keyExtractor;
    private readonly IIndicatorFieldResolver _fieldResolver;

    /// <summary>
    /// Dependencies are stored as given, without null checks.
    /// </summary>
    public MappingKeyInsertionProvider(
        IRSLogger logger,
        IYamlKeyExtractor keyExtractor,
        IIndicatorFieldResolver fieldResolver)
    {
        _logger = logger;
        _keyExtractor = keyExtractor;
        _fieldResolver = fieldResolver;
    }

    /// <summary>
    /// Returns nothing when there is no binding, no schema node, no children or no owner node.
    /// Otherwise it returns a lazily evaluated sequence.
    /// </summary>
    public IEnumerable<CompletionItem> Provide(CompletionRequestContext context)
    {
        var currentBinding = context.Binding;

        if (currentBinding?.SchemaNode == null ||
            currentBinding.SchemaNode.Children == null ||
            currentBinding.SchemaNode.Children.Count == 0)
        {
            return Enumerable.Empty<CompletionItem>();
        }

        var ownerNode = context.SemanticOwnerNode;

        if (ownerNode == null)
        {
            return Enumerable.Empty<CompletionItem>();
        }

        _logger.Log(
            RSLogLevel.Debug,
            "[MappingKeyInsertionProvider] START | Schema=" +
            currentBinding.SchemaNode.Name);

        // A prefix exists only while a bare key is being typed; otherwise every key passes the
        // match.
        var typedPrefix = ResolveTypedKeyPrefix(context);

        // Extracted keys are collected into a hash set with the default ordinal comparer. A
        // present key that differs from the schema name only in case is therefore not treated as
        // existing.
        var existingKeys =
            _keyExtractor
                .Extract(ownerNode)
                .ToHashSet();

        _logger.Log(
            RSLogLevel.Debug,
            "[MappingKeyInsertionProvider] ExistingKeys=[" +
            string.Join(", ", existingKeys) + "]");

        IReadOnlyCollection<SchemaNode> schemaChildren;

        // This is an exact ordinal name match, and it changes only where the candidate keys come
        // from.
        if (string.Equals(
                currentBinding.SchemaNode.Name,
                "INDICATORS_ITEM",
                StringComparison.Ordinal))
        {
            // The resolver's Allowed collection replaces the schema children entirely for this
            // node.
            schemaChildren =
                _fieldResolver
                    .Resolve(currentBinding)
                    .Allowed;
        }
        else
        {
            schemaChildren =
                currentBinding
                    .SchemaNode
                    .Children
                    .Values
                    .ToList();
        }

        // Filtering, ordering and projection run when the caller enumerates the result. Names
        // break ties between equal precedence values.
        return schemaChildren
            .Where(f => !existingKeys.Contains(f.Name))
            .Where(f => IsKeyMatch(f.Name, typedPrefix))
            .OrderBy(f => f.Precedence)
            .ThenBy(f => f.Name)
            .Select(f =>
            {
                switch (f.StructureKind)
                {
                    // Produces plain text such as "period: ". The triggered suggest command then
                    // opens value completion right after the space.
                    case SchemaStructureKind.Scalar:

                        return new CompletionItem
                        {
                            Label = f.Name,

                            Kind = CompletionItemKind.Property,

                            Detail = f.Description,

                            InsertText = $"{f.Name}{':'}{' '}",

                            InsertTextFormat =
                                InsertTextFormat.PlainText,

                            Command = new Command
                            {
                                Name =
                                    "editor.action.triggerSuggest",

                                Title = "Trigger Suggest"
                            }
                        };

                    // Keys holding lists or mappings get a snippet with a newline and two-space
                    // indent. Its $1 tab stop leaves the cursor on the indented child line.
                    case SchemaStructureKind.ScalarList:
                    case SchemaStructureKind.Mapping:
                    case SchemaStructureKind.MappingList:

                        return new CompletionItem
                        {
                            Label = f.Name,

                            Kind = CompletionItemKind.Property,

                            Detail = f.Description,

                            InsertText =
                                $"{f.Name}{':'}{'\n'}  $1",

                            InsertTextFormat =
                                InsertTextFormat.Snippet,

                            Command = new Command
                            {
                                Name =
                                    "editor.action.triggerSuggest",

                                Title = "Trigger Suggest"
                            }
                        };

                    default:
                        // Other structure kinds produce null, which the final Where removes.
                        return null;
                }
            })
            .Where(x => x != null);
    }

    /// <summary>
    /// Only a scalar without ':' counts as a partial key. Once a colon is typed the text is a
    /// key-value pair, and the prefix is empty.
    /// </summary>
    private static string ResolveTypedKeyPrefix(
        CompletionRequestContext context)
    {
        var currentNode = context?.CurrentNode;

        if (currentNode == null)
        {
            return string.Empty;
        }

        if (
            currentNode.Variant ==
            YamlNodeVariant.Scalar &&
            !currentNode.RawText.Contains(':'))
        {
            return currentNode.RawText ?? string.Empty;
        }

        return string.Empty;
    }

    /// <summary>
    /// An empty prefix matches every key. Otherwise the prefix match ignores case, so "PER" matches
    /// "period".
    /// </summary>
    private static bool IsKeyMatch(
        string candidate,
        string prefix)
    {
        if (string.IsNullOrEmpty(prefix))
        {
            return true;
        }

        return candidate.StartsWith(
            prefix,
            StringComparison.OrdinalIgnoreCase);
    }
}
