using System.Reflection;

namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Immutable, process-scoped compiler identity.
/// Captures a single canonical version string exactly once.
///
/// Format: wr-lang/{version}
/// Examples:
///   wr-lang/1.0.0
///   wr-lang/1.0.0-dev+abc123
///
/// This type is:
///  - Thread-safe (Lazy-initialized)
///  - Immutable
///  - Assembly-only (no service registration)
/// </summary>
public sealed class LanguageIdentity
{
    /// <summary>
    /// Built once, on first access, in thread-safe execution mode, so concurrent first callers all
    /// see the same instance. If the build throws, Lazy caches the exception and every later access
    /// rethrows it.
    /// </summary>
    private static readonly Lazy<LanguageIdentity> _instance =
        new(CreateFromCompilerBinary, true);

    private LanguageIdentity(string version)
    {
        Version = version;
    }

    public static LanguageIdentity Instance => _instance.Value;

    public string Version { get; }

    private static LanguageIdentity CreateFromCompilerBinary()
    {
        var assembly = typeof(LanguageIdentity).Assembly;

        // Prefer InformationalVersion (supports semantic + metadata)
        var informational =
            assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                ?.InformationalVersion;

        // Fallback to binary version if missing
        var rawVersion =
            informational ??
            assembly.GetName().Version?.ToString()
            ?? throw new InvalidOperationException(
                "Unable to resolve compiler version.");

        return new LanguageIdentity("wr-lang/" + rawVersion);
    }

    public override string ToString() => Version;
}
