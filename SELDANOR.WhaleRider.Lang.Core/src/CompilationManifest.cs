/*
 * Describes a compiled artifact by its document kind, language version and content hash.
 */
using SELDANOR.WhaleRider.Contracts;

namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class CompilationManifest
{
    public required DocumentKind DocumentKind { get; init; }
    public required string LanguageVersion { get; init; }
    public required string ArtifactHash { get; init; }
}
