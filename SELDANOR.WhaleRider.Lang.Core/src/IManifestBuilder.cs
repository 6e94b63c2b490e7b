namespace SELDANOR.WhaleRider.Lang.Core;

using SELDANOR.WhaleRider.Contracts;

/// <summary>
/// Builds compilation manifest for assets.
/// </summary>
public interface IManifestBuilder
{
    /// <summary>
    /// Manifest is built from canonical JSON, so equal documents produce equal manifests.
    /// </summary>
    CompilationManifest Build(DocumentKind documentKind, string canonicalJson);
}
