/*
 * Gives the DataDomain for an indicator item binding; the nullable return allows no domain.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

using SELDANOR.WhaleRider.Types.Definitions;

public interface IIndicatorDomainResolver
{
    DataDomain? Resolve(SchemaBinding indicatorItemBinding);
}
