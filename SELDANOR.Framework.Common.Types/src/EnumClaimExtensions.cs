/*
 * Converts between attribute-tagged enums and claim strings: the enum's ClaimTypeAttribute gives
 * the claim type, and each field's ClaimValueAttribute gives that field's value. Claim types are
 * cached per enum type and claim values per (type, value) pair, while FromClaimValue rescans the
 * fields on every call.
 */
using System.Collections.Concurrent;
using System.Reflection;

namespace SELDANOR.Framework.Common.Types;

public static class EnumClaimExtensions
{
    private static readonly ConcurrentDictionary<Type, string> _claimTypeCache = new();
    private static readonly ConcurrentDictionary< (Type enumType, object value), string > _claimValueCache = new();

    public static string GetClaimType<TEnum>() where TEnum : struct, Enum
    {
        var enumType = typeof(TEnum);

        // When the attribute is missing, the factory throws and nothing is cached, so every later
        // call throws again.
        return _claimTypeCache.GetOrAdd(enumType, t =>
        {
            var attr = t.GetCustomAttribute<ClaimTypeAttribute>();
            if (attr is null)
                throw new InvalidOperationException($"Enum {t.Name} must declare [ClaimType]");

            return attr.ClaimName;
        });
    }

    public static string ToClaimValue<TEnum>(this TEnum value) where TEnum : struct, Enum
    {
        return _claimValueCache.GetOrAdd((typeof(TEnum), value), key  =>
        {
            // The field is looked up by the value's name, so an undefined number such as (TEnum)99
            // gives "99", finds no field and throws.
            var field = key.enumType.GetField(value.ToString());
            var attr = field?.GetCustomAttribute<ClaimValueAttribute>();

            if (attr is null)
                throw new InvalidOperationException($"Enum value {key.enumType.Name}.{value} must declare [ClaimValue]");

            return attr.Value;
        });
    }

    public static TEnum FromClaimValue<TEnum>(this string claimValue) where TEnum : struct, Enum
    {
        var enumType = typeof(TEnum);

        foreach (var field in enumType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
        {
            var attr = field.GetCustomAttribute<ClaimValueAttribute>();
            // The comparison is exact and case-sensitive; when no field matches, the loop ends and
            // ArgumentException is thrown.
            if (attr != null && attr.Value == claimValue)
                return (TEnum)field.GetValue(null)!;
        }

        throw new ArgumentException($"Unknown claim value '{claimValue}' for enum {enumType.Name}");
    }
}
