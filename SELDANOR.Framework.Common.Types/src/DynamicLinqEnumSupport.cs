using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq.Dynamic.Core;
using System.Linq.Dynamic.Core.CustomTypeProviders;
using System.Reflection;

using Newtonsoft.Json.Converters;

namespace SELDANOR.Framework.Common.Types;

/// <summary>
/// Provides bidirectional string-to-enum conversion for external integration (e.g. Dynamic LINQ queries),
/// honoring <see cref="EnumAliasAttribute"/> for external aliases.
///
/// Dynamic LINQ may pass enum members as:
///   "Member"
///   "Alias"
///   "Int"
///
/// This class resolves those forms to the actual enum member.
///
/// Design decisions:
/// - Lazy caching per enum type (strings ↔ enum)
/// - Case-insensitive fallback for member names
/// - O(1) lookup per resolution
///
/// Primary use cases:
///  - Dynamic LINQ expressions
///  - External system integration using string-based codes
/// </summary>
public static class EnumResolver
{
    /// <summary>
    /// Maps are built once per enum type and only read afterwards. Forward holds alias and
    /// member-name keys, reverse holds only aliased members, and description holds only members
    /// with a non-blank Description.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, Dictionary<string, object>> ForwardCache = new();
    private static readonly ConcurrentDictionary<Type, Dictionary<object, string>> ReverseCache = new();
    private static readonly ConcurrentDictionary<Type, Dictionary<object, string>> DescriptionCache = new();

    /// <summary>
    /// Converts an enum value to its external string representation.
    /// External output uses the enum alias when one is declared.
    /// </summary>
    /// <typeparam name="T">The enum type to use for external string conversion.</typeparam>
    /// <param name="enumValue">The enum value to convert.</param>
    /// <returns>The external enum code.</returns>
    public static string ToExternalString<T>(this T enumValue) where T : Enum
    {
        if (enumValue is null)
        {
            throw new ArgumentNullException(nameof(enumValue));
        }

        // The runtime type is used as the cache key, so a T of System.Enum still finds the
        // concrete enum's map.
        Type runtimeEnumType = enumValue.GetType();

        if (ReverseCache
            .GetOrAdd(runtimeEnumType, BuildReverseMap)
            .TryGetValue(enumValue, out string? externalCode))
        {
            return externalCode;
        }

        // Members with no alias fall back to their plain name, or to the number for a value that
        // has no member.
        return enumValue.ToString();
    }

    /// <summary>
    /// Converts an enum value to its string representation using
    /// the DescriptionAttribute Description if present.
    ///
    /// Fallback order:
    /// 1. Description
    /// 2. ToExternalString()
    ///
    /// Intended for UI scenarios.
    /// </summary>
    /// <typeparam name="T">The enum type.</typeparam>
    /// <param name="enumValue">The enum value.</param>
    /// <returns>The UI display string.</returns>
    public static string GetDescription<T>(this T enumValue) where T : Enum
    {
        if (enumValue is null)
        {
            throw new ArgumentNullException(nameof(enumValue));
        }

        Type runtimeEnumType = enumValue.GetType();

        // A blank description counts as absent, so the external code is returned instead.
        if (DescriptionCache
            .GetOrAdd(runtimeEnumType, BuildDescriptionMap)
            .TryGetValue(enumValue, out string? description) &&
            !string.IsNullOrWhiteSpace(description))
        {
            return description;
        }

        return enumValue.ToExternalString();
    }

    /// <summary>
    /// Converts an enum value to its string representation using
    /// the DescriptionAttribute Description if present.
    ///
    /// Fallback order:
    /// 1. Description
    /// 2. Enum.ToString()
    ///
    /// Intended for UI scenarios.
    /// </summary>
    /// <param name="enumValue">The enum value.</param>
    /// <returns>The UI display string.</returns>
    public static string GetDescription(this object enumValue)
    {
        if (enumValue is null)
        {
            throw new ArgumentNullException(nameof(enumValue));
        }

        Type runtimeEnumType = enumValue.GetType();

        if (!runtimeEnumType.IsEnum)
        {
            throw new ArgumentException("Value must be an enum", nameof(enumValue));
        }

        if (DescriptionCache
            .GetOrAdd(runtimeEnumType, BuildDescriptionMap)
            .TryGetValue(enumValue, out string? description) &&
            !string.IsNullOrWhiteSpace(description))
        {
            return description;
        }

        // Unlike the generic overload, this one falls back to the member name and ignores aliases.
        return enumValue.ToString();
    }

    /// <summary>
    /// Converts an external string code to its corresponding enum value.
    /// Resolution supports aliases, canonical names, and case-insensitive lookup.
    /// </summary>
    /// <typeparam name="T">The enum type to use for external string conversion.</typeparam>
    /// <param name="value">The external enum code or alias.</param>
    /// <returns>The resolved enum value.</returns>
    public static T FromExternalString<T>(this string value) where T : Enum
    {
        return FromExternalString(value, typeof(T)) is T resolved
            ? resolved
            : throw new ArgumentException($"'{value}' is not a {typeof(T).Name}", nameof(value));
    }
    /// <summary>
    /// Non-generic version for runtime enum types.
    /// </summary>
    /// <param name="value">The external enum code or alias.</param>
    /// <param name="enumType">The runtime enum type.</param>
    /// <returns>The resolved enum value boxed as object.</returns>
    public static object FromExternalString(this string value, Type enumType)
    {
        if (enumType == null)
        {
            throw new ArgumentNullException(nameof(enumType));
        }

        if (!enumType.IsEnum)
        {
            throw new ArgumentException("Type must be an enum", nameof(enumType));
        }

        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException(nameof(value));
        }

        // The dictionary uses the default comparer, so alias and name matches here are
        // case-sensitive; the ignore-case attempt comes only in the parse below.
        Dictionary<string, object> forwardMap = ForwardCache.GetOrAdd(enumType, BuildForwardMap);

        if (forwardMap.TryGetValue(value, out object? resolvedEnum))
        {
            return resolvedEnum;
        }

        // The parse also accepts numeric strings such as "2". If it fails, null is returned, and
        // the generic overload throws an ArgumentException.
        Enum.TryParse(enumType, value, ignoreCase: true, out object? parsedEnum);
        return parsedEnum;
    }

    /// <summary>
    /// Builds the map used to convert external enum codes to enum members.
    /// </summary>
    /// <param name="enumType">The enum type to inspect.</param>
    /// <returns>A dictionary of supported enum-code-to-enum mappings.</returns>
    private static Dictionary<string, object> BuildForwardMap(Type enumType)
    {
        Dictionary<string, object> result = new();

        // Public static fields of an enum are exactly its members; value__ is an instance field
        // and is not included.
        var fields = enumType.GetFields(BindingFlags.Public | BindingFlags.Static);


        foreach (FieldInfo field in fields)
        {
            object enumValue = field.GetValue(null)!;

            EnumAliasAttribute? aliasAttribute = field.GetCustomAttribute<EnumAliasAttribute>();

            if (aliasAttribute != null && !string.IsNullOrWhiteSpace(aliasAttribute.Alias))
            {
                // The alias is written before the member name, so if an alias equals another
                // member's name, that member's entry written later wins.
                result[aliasAttribute.Alias] = enumValue;
            }

            // The member name is always a key, so names keep resolving even when an alias is
            // declared.
            result[field.Name] = enumValue;

        }
        return result;
    }

    /// <summary>
    /// Builds the map used to serialize enum values to their external codes.
    /// </summary>
    /// <param name="enumType">The enum type to inspect.</param>
    /// <returns>A dictionary of enum-to-external-code mappings.</returns>
    private static Dictionary<object, string> BuildReverseMap(Type enumType)
    {
        Dictionary<object, string> result = new();

        var fields = enumType.GetFields(BindingFlags.Public | BindingFlags.Static);

        foreach (FieldInfo field in fields)
        {
            var enumValue = field.GetValue(null)!;

            var aliasAttribute = field.GetCustomAttribute<EnumAliasAttribute>();

            if (aliasAttribute != null && !string.IsNullOrWhiteSpace(aliasAttribute.Alias))
            {
                // If two members share a value, the last aliased field read sets the code for that
                // value.
                result[enumValue] = aliasAttribute.Alias;
            }
        }

        return result;
    }

    /// <summary>
    /// Builds the map used to resolve DescriptionAttribute Description for UI display.
    /// </summary>
    private static Dictionary<object, string> BuildDescriptionMap(Type enumType)
    {
        var result = new Dictionary<object, string>();

        var fields = enumType.GetFields(BindingFlags.Public | BindingFlags.Static);

        foreach (var field in fields)
        {
            var enumValue = field.GetValue(null)!;

            var descriptionAttribute = field.GetCustomAttribute<DescriptionAttribute>();

            if (descriptionAttribute != null && !string.IsNullOrWhiteSpace(descriptionAttribute.Description))
            {
                result[enumValue] = descriptionAttribute.Description;
            }
        }

        return result;
    }
}

public partial class EnumsTypeProvider : DefaultDynamicLinqCustomTypeProvider
{
    /// <summary>
    /// Gathers every enum in the loaded assemblies so that Dynamic LINQ text can name them.
    /// Assemblies that only partly load still give the types that did load.
    /// </summary>
    private static HashSet<Type> LoadEnumTypes()
    {
        var enumTypes = new HashSet<Type>();

        var types = AppDomain.CurrentDomain
            .GetAssemblies()
            .SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); }
            })
            .Where(t => t!.IsEnum);

        foreach (var type in types)
        {
            enumTypes.Add(type!);
        }
        return enumTypes;
    }
}

public class DistributedLockException : Exception
{
    public DistributedLockException(string message) : base(message)
    {
    }
}
