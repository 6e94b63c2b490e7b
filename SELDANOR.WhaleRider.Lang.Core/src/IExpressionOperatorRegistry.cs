namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Catalog of expression operators, filtered by ExpressionOperatorGroup flags.
/// </summary>
public interface IExpressionOperatorRegistry
{
    /// <summary>
    /// Returns all value operators that allowed by the given group.
    /// </summary>
    IReadOnlyCollection<ExpressionValueOperator> GetValueOperators(
        ExpressionOperatorGroup allowedGroups);

    /// <summary>
    /// Returns all structural tokens (e.g. ParenLeft/Right)
    /// </summary>
    IReadOnlyCollection<ExpressionStructuralToken> GetStructuralTokens();
}
