/*
 * Produces a new completion item that matches the given one except for its sort text. It does this
 * by assigning each listed property from the source into a fresh instance, so the source item
 * itself is not modified.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace SELDANOR.WhaleRider.Lang.Lsp;
public static class LspCompletionItemUtils
{
    /// <summary>
    /// Any CompletionItem property not named in this initializer gets its default value in the
    /// result, so a property must be listed here to carry over.
    /// </summary>
    public static CompletionItem WithSortText(this CompletionItem item, string sortText)
        => new()
        {
            Label = item.Label,
            Kind = item.Kind,
            InsertText = item.InsertText,
            InsertTextFormat = item.InsertTextFormat,
            Command = item.Command,
            SortText = sortText,
            FilterText = item.FilterText,
            Detail = item.Detail,
            Documentation = item.Documentation,
            TextEdit = item.TextEdit,
            AdditionalTextEdits = item.AdditionalTextEdits,
            Data = item.Data,
            CommitCharacters = item.CommitCharacters,
            Preselect = item.Preselect,
            Tags = item.Tags,
            Deprecated = item.Deprecated
        };
}
