namespace SELDANOR.WhaleRider.Lang.Core
{
    /// <summary>
    /// Immutable, domain-owned semantic orientation produced at a decision boundary.
    /// This is NOT world state, NOT universal context, NOT a god object.
    /// Each domain (YAML, DevOps, Graph, etc.) produces its own contexts.
    /// </summary>
    public sealed record SemanticContext
    {
        /// <summary>
        /// The owning domain (e.g. YAML, DevOps, SEMT).
        /// </summary>
        public required string Domain { get; init; }

        /// <summary>
        /// The semantic scope where the decision was made.
        /// Examples:
        ///   yaml.property_exp
        ///   devops.trigger
        ///   yaml.literal_exp
        ///   graph.rel_pointer_exp
        /// </summary>
        public required string Scope { get; init; }
    }
}
