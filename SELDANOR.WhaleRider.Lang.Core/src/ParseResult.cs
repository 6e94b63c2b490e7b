
namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Root is the parser's virtual root at Line -1. The real top-level lines are its children.
/// </summary>
public sealed class ParseResult
{
    /// <summary>
    /// Parsed YAML root node.
    /// </summary>
    public YamlNode Root { get; init; }

    /// <summary>
    /// Structural diagnostics discovered while parsing.
    /// </summary>
    public IReadOnlyList<ValidationDiagnostic> Diagnostics
    {
        // Diagnostics are structural only and do not stop parsing. The tree is always returned.
        get; init;
    }
}
