/*
 * Converts validator diagnostics into CompilationDiagnostic records by copying the location
 * fields, flattening the range to text and building a readable message.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace SELDANOR.WhaleRider.Lang.Core;

internal static class CompilationDiagnosticMapper
{
    /// <summary>
    /// Range becomes "startLine:startChar-endLine:endChar" only when the range and both of its ends
    /// exist, so (3,4)–(3,10) gives "3:4-3:10"; otherwise it is null. Message joins the description
    /// and the path as "&lt;description&gt;. Issue at &lt;path&gt;".
    /// </summary>
    public static CompilationDiagnostic Map(ValidationDiagnostic diagnostic)
        => new()
        {
            Severity        = MapSeverity(diagnostic.Severity),
            Code            = diagnostic.Code,
            CodeDescription = diagnostic.CodeDescription,
            IssuePath       = diagnostic.IssuePath,
            Line            = diagnostic.Line,
            Indent          = diagnostic.Indent,
            RawText         = diagnostic.RawText,
            Range           = diagnostic.Range is { Start: not null, End: not null }
                ? $"{diagnostic.Range.Start.Line}:{diagnostic.Range.Start.Character}-{diagnostic.Range.End.Line}:{diagnostic.Range.End.Character}"
                : null,
            Message         = $"{diagnostic.CodeDescription}. Issue at {diagnostic.IssuePath}"
        };

    /// <summary>
    /// Any severity other than ERROR and WARNING, including values not listed here, becomes
    /// Information.
    /// </summary>
    private static DiagnosticSeverity MapSeverity(ValidationSeverity severity)
        => severity switch
        {
            ValidationSeverity.ERROR   => DiagnosticSeverity.Error,
            ValidationSeverity.WARNING => DiagnosticSeverity.Warning,
            ValidationSeverity.INFO    => DiagnosticSeverity.Information,
            _                          => DiagnosticSeverity.Information
        };
}
