/*
 * Takes a bound schema context and an LSP cursor position and returns zero or more OmniSharp
 * CompletionItem values.
 */
namespace  SELDANOR.WhaleRider.Lang.Core;
public interface ICompletionCoordinator
{
    IEnumerable<OmniSharp.Extensions.LanguageServer.Protocol.Models.CompletionItem> Complete(SchemaBindingContext bindingContext, OmniSharp.Extensions.LanguageServer.Protocol.Models.Position cursor);
}
