/*
 * Yes/no check of an indicator item field schema against a domain, which may be null.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

using SELDANOR.WhaleRider.Types.Definitions;

public interface IIndicatorScopeResolver
{
    bool IsAllowed(SchemaNode indicatorItemFieldSchema, DataDomain? domain);
}
