namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Binding outcome; UNRESOLVED means YAML exists but no schema match was found.
/// </summary>
public enum SchemaBindingState
{
    // Something must be existing in YAML and schema.
    RESOLVED,
    // YAML must be present
    UNRESOLVED,
    INVALID,
    // Bound against one specific schema node (or chosen variant).
    BoundSpecific = RESOLVED
}
