namespace SELDANOR.WhaleRider.Lang.Core
{
    /// <summary>
    /// Kinds a token can be classified as. There is no kind for strings or parentheses.
    /// </summary>
    public enum ExpressionTokenKind
    {
        OPERATOR,
        IDENTIFIER,
        NUMBER,
    }
}
