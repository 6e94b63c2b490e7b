namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Syntax check for expression text; each error carries the unexpected token text.
/// </summary>
public interface IExpressionSyntaxValidator
{
    /// <summary>
    /// Validates the expression string and
    /// returns a list of syntax errors with unexpected token text.
    /// </summary>
    IReadOnlyList<ExpressionSyntaxError> Validate(string expression);
}
