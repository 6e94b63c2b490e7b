/*
 * Builds an IndicatorFieldSet from one indicator item binding; the return type is non-nullable.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public interface IIndicatorFieldResolver
{
    IndicatorFieldSet Resolve(SchemaBinding indicatorItemBinding);
}
