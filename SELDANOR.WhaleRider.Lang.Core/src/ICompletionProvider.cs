namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// One source of completion entries; several providers can each add items for the same request
/// context.
/// </summary>
public interface ICompletionProvider
{
    /// <summary>
    /// Provide completion entries
    /// </summary>
    /// <param name="context"></param>
    /// <returns>Completion items</returns>
    IEnumerable<OmniSharp.Extensions.LanguageServer.Protocol.Models.CompletionItem> Provide(CompletionRequestContext context);
}
