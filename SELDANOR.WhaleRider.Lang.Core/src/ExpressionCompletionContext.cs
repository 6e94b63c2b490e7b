namespace SELDANOR.WhaleRider.Lang.Core
{
    /// <summary>
    /// Context for expression completion: the permitted operator groups
    /// and the identifiers available in the expression.
    /// </summary>
    public sealed class ExpressionCompletionContext
    {
        /// <summary>
        /// Operator groups are flags; Default allows all of them and starts with no identifiers.
        /// </summary>
        public ExpressionOperatorGroup PermittedOperatorGroups { get; init; }

        public static ExpressionCompletionContext Default =>
            new ExpressionCompletionContext
            {
                PermittedOperatorGroups = ExpressionOperatorGroup.ALL
            };

        /// <summary>
        /// Keys are identifier names; the initializer keeps it non-null unless a caller sets it to
        /// null.
        /// </summary>
        public Dictionary<string, ExpressionIdentifier> Identifiers { get; init; } =
            new Dictionary<string, ExpressionIdentifier>();
    }
}
