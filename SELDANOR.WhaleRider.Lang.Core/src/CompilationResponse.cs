/*
 * The outcome of a compilation, created only through the Success and Failure factories; a failure
 * carries diagnostics but no artifacts.
 */
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SELDANOR.WhaleRider.Contracts;
using Diagnostic = OmniSharp.Extensions.LanguageServer.Protocol.Models.Diagnostic;

namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class CompilationResponse
{
    private CompilationResponse(
        CompilationStatus status,
        IReadOnlyList<CompilationDiagnostic> diagnostics,
        CompilationArtifacts? artifacts)
    {
        Status = status;
        // Copied from the manifest so the hash can be read directly; it is null whenever the
        // artifacts or their manifest are absent, as on every Failure.
        ArtifactHash = artifacts?.Manifest?.ArtifactHash;
        Diagnostics = diagnostics;
        Artifacts = artifacts;
    }

    public CompilationStatus Status { get; }
    public string? ArtifactHash { get; init; }
    public IReadOnlyList<CompilationDiagnostic> Diagnostics { get; }
    public CompilationArtifacts? Artifacts { get; }

    /// <summary>
    /// Both factories replace a null diagnostics list with an empty one, so Diagnostics is never
    /// null when built through them.
    /// </summary>
    public static CompilationResponse Success(
        IReadOnlyList<CompilationDiagnostic> diagnostics,
        CompilationArtifacts artifacts)
        => new(CompilationStatus.SUCCESS, diagnostics ?? new List<CompilationDiagnostic>(), artifacts);

    public static CompilationResponse Failure(
        IReadOnlyList<CompilationDiagnostic> diagnostics)
        => new(CompilationStatus.FAILED, diagnostics ?? new List<CompilationDiagnostic>(), null);
}
