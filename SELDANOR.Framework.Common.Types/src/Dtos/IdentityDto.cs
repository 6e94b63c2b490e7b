using System.Reflection;
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.Framework.Common.Types.Dtos;

/// <summary>
/// Base of stored entities: the properties marked [UniqueKey] identify one entity.
/// </summary>
public class IdentityDto : IDto
{
    /// <summary>
    /// Equality on every [UniqueKey] property, by precedence then name, joined with And.
    /// </summary>
    public virtual Filter ToFilter()
    {
        var keys = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(p => (Property: p, Key: p.GetCustomAttribute<UniqueKeyAttribute>(true)))
            .Where(k => k.Key is not null)
            .OrderBy(k => k.Key!.Precedence).ThenBy(k => k.Property.Name, StringComparer.Ordinal)
            .Select(k => new Filter(k.Property.Name, BooleanOperator.EQUAL, k.Property.GetValue(this)));

        return new Filter(BooleanOperator.And, keys);
    }
}
