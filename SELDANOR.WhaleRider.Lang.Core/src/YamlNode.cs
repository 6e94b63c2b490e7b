using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Immutable semantic representation of a YAML line.
/// No document knowledge allowed.
/// </summary>
public sealed record YamlNode
{
    /// <summary>
    /// Zero-based line number in document.
    /// -1 is reserved for document root.
    /// </summary>
    public int Line { get; init; }

    /// <summary>
    /// Indentation width in spaces (tabs handled by caller).
    /// </summary>
    public int Indent { get; init; }

    /// <summary>
    /// Raw trimmed text for diagnostics / debugging.
    /// </summary>
    public string RawText { get; init; }

    /// <summary>
    /// Parent node, null for root.
    /// </summary>
    public YamlNode Parent { get; set; }

    /// <summary>
    /// Immediate children (tree shape only).
    /// </summary>
    public List<YamlNode> Children { get; set; }

    /// <summary>
    /// Why this line exists.
    /// </summary>
    public YamlNodeVariant Variant { get; init; }
}
