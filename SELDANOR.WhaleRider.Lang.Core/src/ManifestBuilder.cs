/*
 * Builds the manifest for compiled JSON, stamping the current language version and a hash of the
 * exact JSON text.
 */
using SELDANOR.WhaleRider.Contracts;
using SELDANOR.WhaleRider.Types.Utils;

namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class ManifestBuilder: IManifestBuilder
{
    public CompilationManifest Build(
        DocumentKind documentKind,
        string canonicalJson)
    {
        // Null, empty or whitespace JSON is rejected with ArgumentException before anything is
        // hashed.
        if (string.IsNullOrWhiteSpace(canonicalJson))
            throw new ArgumentException(
                "Canonical JSON must be provided.",
                nameof(canonicalJson));
        
        string languageVersion = LanguageIdentity.Instance.Version;

        // Hashes the exact string passed in, whitespace included.
        var artifactHash = Crypto.Sha256Hex(canonicalJson);
        
        return new CompilationManifest
        {
            DocumentKind = documentKind,
            LanguageVersion = languageVersion,
            ArtifactHash = artifactHash
        };
    }
}
