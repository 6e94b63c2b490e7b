/*
 * Attributes that give an enum its claim name and each enum field its claim string;
 * EnumClaimExtensions reads both.
 */
namespace SELDANOR.Framework.Common.Types;

[AttributeUsage(AttributeTargets.Field)]
public sealed class ClaimValueAttribute : Attribute
{
    public string Value { get; }

    public ClaimValueAttribute(string value)
    {
        Value = value;
    }
}

[AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
public sealed class ClaimTypeAttribute : Attribute
{
    public string ClaimName { get; }

    public ClaimTypeAttribute(string claimName)
    {
        ClaimName = claimName;
    }
}
