namespace SELDANOR.WhaleRider.Lang.Core;

using SELDANOR.WhaleRider.Contracts;

/// <summary>
/// Entry point for completions, either by document URI or by raw YAML text with its document kind.
/// </summary>
public interface ICompletionService
{
    /// <summary>
    /// Get completions by parsing for a document uri.
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    IEnumerable<OmniSharp.Extensions.LanguageServer.Protocol.Models.CompletionItem> GetCompletions(Uri uri, OmniSharp.Extensions.LanguageServer.Protocol.Models.Position position);

    /// <summary>
    /// Get completions by parsing a yaml document of the given kind.
    /// </summary>
    /// <param name="documentKind"></param>
    /// <param name="yaml"></param>
    /// <returns></returns>
    IEnumerable<OmniSharp.Extensions.LanguageServer.Protocol.Models.CompletionItem> GetCompletions(DocumentKind documentKind, string yaml, OmniSharp.Extensions.LanguageServer.Protocol.Models.Position position);
}
