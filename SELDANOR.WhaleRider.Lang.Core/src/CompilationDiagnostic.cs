/*
 * Holds one compiler diagnostic in a form shaped for callers: LSP severity, validation code and
 * description, issue path, line and indent, raw source text, an optional formatted range, and a
 * message.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class CompilationDiagnostic
{
    public required DiagnosticSeverity Severity { get; init; }
    public required ValidationCode Code { get; init; }
    public required string CodeDescription { get; init; }
    public required string IssuePath { get; init; }
    public required int Line { get; init; }
    public required int Indent { get; init; }
    public required string? RawText { get; init; }
    public required string? Range { get; init; }
    public required string Message { get; init; }
}
