namespace  SELDANOR.WhaleRider.Lang.Core;
/// <summary>
/// Lexical kind of one expression token; a dotted path is split into IDENTIFIER and DOT tokens.
/// </summary>
public enum ExpressionTokenKind
{
    /// <summary>
    /// e.g. Execution.Source.Broadcast.Action etc.
    /// </summary>
    IDENTIFIER,

    /// <summary>
    /// (5.4, 10, .34 etc.)
    /// </summary>
    NUMERIC_LITERAL,

    /// <summary>
    /// 'BUY', "AAPL", "Hello World"
    /// </summary>
    STRING_LITERAL,

    /// <summary>
    /// comparison, logical, add, multiplication
    /// </summary>
    VALUE_OPERATOR,

    /// <summary>
    /// <para>In 'Execution.Type.Broadcast', there are 2 '.'s dots</para>
    /// A (dot) needs to join an identifier with 2 identifers:
    /// value operator, whitespace, (, ), , are all delimiters that end an identifier.
    /// .Type is an identifier. .a b, .3 .1abc etc. aren't identifiers.
    /// </summary>
    DOT,

    /// <summary>
    /// (, )
    /// </summary>
    STRUCTURAL
}
