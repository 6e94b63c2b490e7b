/*
 * Combines a schema binding context with an LSP cursor position to yield one
 * SemanticCursorContext.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

using OmniSharp.Extensions.LanguageServer.Protocol.Models;

public interface ISemanticCursorContextResolver
{
    SemanticCursorContext Resolve(SchemaBindingContext bindingContext, Position cursor);
}
