/*
 * Turns a next-token result into LSP completion items, emitting structural tokens first, then
 * identifiers, then operators, each group in the order its list holds them. Items with blank
 * labels are skipped and every item inserts plain text. Only identifiers may insert text that
 * differs from their label. The method is an iterator, so nothing is read from the result until
 * the caller enumerates it, and a null result or a null list yields nothing.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace SELDANOR.WhaleRider.Lang.Core
{
    public static class ExpressionCompletionMapper
    {
        /// <summary>
        /// The item kind is set per group (Snippet for structural tokens, Variable for identifiers,
        /// Operator for operators), so the client can tell the groups apart.
        /// </summary>
        public static IEnumerable<CompletionItem> Map(ExpressionNextTokenResult result)
        {
            if (result == null)
                yield break;

            // Structural tokens (parentheses)
            if (result.StructuralTokens != null)
            {
                foreach (var token in result.StructuralTokens)
                {
                    if (string.IsNullOrWhiteSpace(token.Label))
                        continue;

                    yield return new CompletionItem
                    {
                        Label = token.Label,
                        Kind = CompletionItemKind.Snippet,
                        Detail = token.Description,
                        InsertText = token.Label,
                        InsertTextFormat = InsertTextFormat.PlainText
                    };
                }
            }

            // Identifiers (dynamic)
            if (result.Identifiers != null)
            {
                foreach (var token in result.Identifiers)
                {
                    if (string.IsNullOrWhiteSpace(token.Label))
                        continue;

                    // Uses the identifier's own InsertText when it is set, otherwise its label.
                    yield return new CompletionItem
                    {
                        Label = token.Label,
                        Kind = CompletionItemKind.Variable,
                        Detail = token.Description,
                        InsertText = token.InsertText ?? token.Label,
                        InsertTextFormat = InsertTextFormat.PlainText
                    };
                }
            }

            // Operators
            if (result.Operators != null)
            {
                foreach (var op in result.Operators)
                {
                    if (string.IsNullOrWhiteSpace(op.Label))
                        continue;

                    yield return new CompletionItem
                    {
                        Label = op.Label,
                        Detail = op.Description,
                        Kind = CompletionItemKind.Operator,
                        InsertText = op.Label,
                        InsertTextFormat = InsertTextFormat.PlainText
                    };
                }
            }
        }
    }
}
