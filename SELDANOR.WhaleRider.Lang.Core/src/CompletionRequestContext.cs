using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class CompletionRequestContext
{
    /// <summary>
    /// Concrete binding container with valid schema reference
    /// </summary>
    public required SchemaBinding Binding { get; init; }
    
    /// <summary>
    /// Resolved cursor context from YAML AST
    /// </summary>
    public required YamlNode? CurrentNode { get; init; }
    
    /// <summary>
    /// The node whose schema decides what may be completed. It can differ from CurrentNode.
    /// </summary>
    public required YamlNode? SemanticOwnerNode { get; init; }
    
    public required LexicalRegion LexicalRegion { get; init; }
    
    public required SemanticRegion SemanticRegion { get; init; }
    
    public required Position Cursor { get; init; }
    
    /// <summary>
    /// Start of the identifier being typed, or the cursor itself when there is none.
    /// </summary>
    public required Position CompletionAnchor { get; init; }
}
