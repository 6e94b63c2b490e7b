/*
 * Inputs to one schema refinement: a base binding plus optional owner and active YAML nodes.
 */
namespace SELDANOR.WhaleRider.Lang.Core
{
  public sealed class SchemaRefinementContext
  {
    public SchemaBinding BaseBinding { get; init; }

    public YamlNode OwnerNode { get; init; }

    public YamlNode ActiveChildNode { get; init; }

    public SchemaBindingContext BindingContext { get; init; }
  }
}
