/*
 * Supplies an alternative external name for an enum field through Alias.
 */
namespace SELDANOR.Framework.Common.Types;

[AttributeUsage(AttributeTargets.Field)]
public sealed class EnumAliasAttribute : Attribute
{
    public string Alias { get; }

    public EnumAliasAttribute(string alias)
    {
        Alias = alias;
    }
}
