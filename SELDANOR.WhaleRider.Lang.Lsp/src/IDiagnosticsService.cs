/*
 * Contract for turning a document's URI and text into LSP diagnostics, with the validation passes
 * chosen by the caller.
 */
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SELDANOR.WhaleRider.Lang.Core;

namespace SELDANOR.WhaleRider.Lang.Lsp;

public interface IDiagnosticsService
{
    IReadOnlyList<Diagnostic> GetDiagnostics(
        DocumentUri documentUri,
        string text,
        ValidationPass passes);
}
