/*
 * Produces one SchemaBinding from a SchemaRefinementContext, which carries all input to the
 * refinement.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public interface ISchemaBindingRefiner
{
    SchemaBinding Refine(SchemaRefinementContext context);
}
