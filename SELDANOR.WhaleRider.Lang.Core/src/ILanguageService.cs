namespace SELDANOR.WhaleRider.Lang.Core;

using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SELDANOR.WhaleRider.Contracts;
using System.Text.Json.Serialization;

/// <summary>
/// Core abstraction for domain-specific language services.
/// <para>Implementations provide language-specific compilation, completion and parsing behavior.</para>
/// </summary>
public interface ILanguageService
{
    /// <summary>
    /// Construct language schema of supported document kinds
    /// </summary>
    /// <returns></returns>
    LanguageSchema GetDocumentKinds();
    /// <summary>
    /// Construct language schema for a document.
    /// </summary>
    /// <param name="documentKind">Document's kind</param>
    /// <returns></returns>
    LanguageSchema GetDocumentSchema(
        DocumentKind documentKind);
    /// <summary>
    /// Resolve completion for target document (yaml) and its cursor position
    /// </summary>
    /// <param name="documentKind">Document kind</param>
    /// <param name="document">Yaml document that user is typing</param>
    /// <param name="line">Cursor's line and character index</param>
    /// <param name="character">Cursor's line and character index</param>
    /// <returns>Resolution of completion</returns>
    IEnumerable<CompletionItem> GetCompletionsAt(
        DocumentKind documentKind,
        string document,
        int line,
        int character);

    /// <summary>
    /// Resolve a next completions for a target yaml document
    /// </summary>
    /// <param name="documentKind"></param>
    /// <param name="document"></param>
    /// <returns></returns>
    IEnumerable<CompletionItem> GetNextCompletions(
        DocumentKind documentKind,
        string document);

    /// <summary>
    /// Validates a yaml document and returns compile results
    /// </summary>
    /// <param name="documentKind"></param>
    /// <param name="document"></param>
    /// <returns></returns>
    CompilationResponse Compile(
        DocumentKind documentKind,
        string document);

}
