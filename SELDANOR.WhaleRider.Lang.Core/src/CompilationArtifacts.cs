/*
 * Pairs the compiled document's canonical JSON with its manifest.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class CompilationArtifacts
{
    public required string CanonicalJson { get; init; }
    public required CompilationManifest Manifest { get; init; }
}
