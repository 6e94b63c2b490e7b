/*
 * Builds a schema description of a type by reflection. Export reads the public instance properties
 * that carry SchemaFieldAttribute and turns each one into a LanguageField through ExportField.
 * ExportField recurses back into Export for nested object, collection item and variant types. A
 * visited set shared across the recursion holds the types on the current path, so a type that
 * refers back to itself gets an empty schema instead of recursing forever. Fields and enum values
 * are sorted by precedence and then by name, and small helpers classify a type as a collection, a
 * scalar or a LanguageDataType.
 */
using SELDANOR.WhaleRider.Types.Schema;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace SELDANOR.WhaleRider.Lang.Core
{
    public sealed class LanguageSchemaExporter : ILanguageSchemaExporter
    {
        public LanguageSchema Export(Type rootType)
        {
            // Each public call starts a fresh visited set, so cycle tracking never leaks between
            // calls.
            return Export(rootType, new HashSet<Type>());
        }

        private LanguageSchema Export(Type type, HashSet<Type> visited)
        {
            // Unwrapping Nullable first makes int? and int share one visited entry and one schema.
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (visited.Contains(type))
            {
                // Cycle guard: if type A has a property of type A, the inner export of A returns a
                // bare schema without the language and format values set below.
                return new LanguageSchema();
            }

            visited.Add(type);

            LanguageSchema schema = new LanguageSchema
            {
                Language = "WhaleRider",
                DocumentFormat = "yaml",
                SchemaFormat = "json"
            };

            // Properties without SchemaFieldAttribute map to null and are dropped by the Where
            // before sorting.
            List<LanguageField> fields = type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Select(p =>
            {
                SchemaFieldAttribute? schemaField = p.GetCustomAttribute<SchemaFieldAttribute>();

                if (schemaField is null)
                {
                    return null;
                }

                return ExportField(p, schemaField, visited);
            }).Where(x => x is not null).OrderBy(x => x!.Precedence).ThenBy(x => x!.Name).ToList()!;

            schema.Fields = fields!;

            // The type is removed on the way out, so only ancestors count as a cycle; if A has two
            // properties of type B, both still get B's full schema.
            visited.Remove(type);

            return schema;
        }

        /// <summary>
        /// Only one case applies per field, checked in this order: variants, then collections, then
        /// enums, then any other non-scalar type; scalars get neither a schema nor enum values.
        /// </summary>
        private LanguageField ExportField(PropertyInfo property, SchemaFieldAttribute schemaField, HashSet<Type> visited)
        {
            Type propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

            DescriptionAttribute? description = property.GetCustomAttribute<DescriptionAttribute>();

            SchemaScopeAttribute? scope = property.GetCustomAttribute<SchemaScopeAttribute>();

            SchemaDiscriminatorAttribute? discriminator = property.GetCustomAttribute<SchemaDiscriminatorAttribute>();

            SchemaAllowedDomainsAttribute? allowedDomains = property.GetCustomAttribute<SchemaAllowedDomainsAttribute>();

            // Variants are searched on the property's own type, so a property whose type has
            // SchemaVariantAttribute members is described only by its variant list, sorted by
            // name.
            List<PropertyInfo> variantProperties = propertyType.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.GetCustomAttribute<SchemaVariantAttribute>() is not null).ToList();

            // ValueType describes the item type for collections, so a List<int> property reports
            // INTEGER.
            LanguageField field = new LanguageField
            {
                Name = schemaField.Name,
                Description = description?.Description,
                Kind = schemaField.Kind,
                ValueType = GetValueType(propertyType),
                IsRequired = schemaField.IsRequired,
                IsExpression = schemaField.IsExpression,
                IsIdentifier = schemaField.IsIdentifier,
                Precedence = schemaField.Precedence,
                Scopes = scope?.Scopes?.ToList(),
                Discriminator = discriminator?.Name,
                AllowedDomains = allowedDomains?.Domains?.ToList()
            };

            if (variantProperties.Count > 0)
            {
                field.Variants = variantProperties.Select(p =>
                {
                    return new LanguageVariant
                    {
                        Name = p.GetCustomAttribute<SchemaVariantAttribute>()!.Name,
                        Schema = Export(p.PropertyType, visited)
                    };
                })
                .OrderBy(v => v.Name)
                .ToList();

                return field;
            }

            // For collections, enum items get their values listed, complex items get a nested
            // schema, and scalar items such as string get neither.
            if (TryGetCollectionItemType(propertyType, out Type? itemType))
            {
                if (itemType!.IsEnum)
                {
                    field.EnumValues = ExportEnum(itemType);
                }
                else if (!IsScalar(itemType))
                {
                    field.Schema = Export(itemType, visited);
                }

                return field;
            }

            if (propertyType.IsEnum)
            {
                field.EnumValues = ExportEnum(propertyType);
                return field;
            }

            if (!IsScalar(propertyType))
            {
                field.Schema = Export(propertyType, visited);
            }

            return field;
        }

        /// <summary>
        /// Reports the element type of an array or of the IEnumerable&lt;T&gt; the type implements;
        /// for example, a Dictionary&lt;K,V&gt; yields KeyValuePair&lt;K,V&gt;.
        /// </summary>
        private static bool TryGetCollectionItemType(Type type, out Type? itemType)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;

            // String is excluded first because it implements IEnumerable<char> and would otherwise
            // count as a collection of char.
            if (type == typeof(string))
            {
                itemType = null;
                return false;
            }

            if (type.IsArray)
            {
                itemType = type.GetElementType();
                return true;
            }

            // The type itself is appended because GetInterfaces on IEnumerable<T> does not include
            // that interface, so a property typed as IEnumerable<T> would otherwise be missed.
            foreach (Type interfaceType in type.GetInterfaces().Append(type))
            {
                if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    itemType = interfaceType.GetGenericArguments()[0];
                    return true;
                }
            }

            itemType = null;
            return false;
        }

        /// <summary>
        /// An enum's public static fields are its members; a member without
        /// FieldPrecedenceAttribute gets Int32.MaxValue, so it sorts after the ranked ones and by
        /// name among the other unranked members.
        /// </summary>
        private static List<LanguageEnumValue> ExportEnum(Type enumType)
        {
            return enumType.GetFields(BindingFlags.Static | BindingFlags.Public).Select(field => new LanguageEnumValue
            {
                Name = field.Name,
                Description = field.GetCustomAttribute<DescriptionAttribute>()?.Description,
                Precedence = field.GetCustomAttribute<FieldPrecedenceAttribute>()?.Precedence ?? Int32.MaxValue
            })
            .OrderBy(x => x.Precedence)
            .ThenBy(x => x.Name)
            .ToList();
        }

        /// <summary>
        /// IsPrimitive covers bool, char, the integer types, float and double, but not decimal,
        /// which is why decimal is listed separately.
        /// </summary>
        private static bool IsScalar(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;

            return type.IsPrimitive ||
                   type.IsEnum ||
                   type == typeof(String) ||
                   type == typeof(decimal) ||
                   type == typeof(DateTime) ||
                   type == typeof(DateTimeOffset) ||
                   type == typeof(DateOnly) ||
                   type == typeof(TimeOnly) ||
                   type == typeof(TimeSpan) ||
                   type == typeof(Guid);
        }

        /// <summary>
        /// A collection is unwrapped only once, so int[] gives INTEGER while
        /// List&lt;List&lt;int&gt;&gt; sees List&lt;int&gt; and returns OBJECT; decimal maps to
        /// DOUBLE, and unlisted types such as char or TimeOnly end up as OBJECT.
        /// </summary>
        private static LanguageDataType GetValueType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (TryGetCollectionItemType(type, out Type? itemType))
            {
                type = itemType!;
            }

            if (type.IsEnum)
            {
                return LanguageDataType.ENUM;
            }

            if (type == typeof(String))
            {
                return LanguageDataType.STRING;
            }

            if (type == typeof(Boolean))
            {
                return LanguageDataType.BOOLEAN;
            }

            if (type == typeof(Byte) ||
                type == typeof(SByte) ||
                type == typeof(Int16) ||
                type == typeof(UInt16) ||
                type == typeof(Int32) ||
                type == typeof(UInt32) ||
                type == typeof(Int64) ||
                type == typeof(UInt64))
            {
                return LanguageDataType.INTEGER;
            }

            if (type == typeof(Single) ||
                type == typeof(Double) ||
                type == typeof(decimal))
            {
                return LanguageDataType.DOUBLE;
            }

            if (type == typeof(TimeSpan))
            {
                return LanguageDataType.DURATION;
            }

            if (type == typeof(DateOnly))
            {
                return LanguageDataType.DATE;
            }

            if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
            {
                return LanguageDataType.DATETIME;
            }

            if (type == typeof(Guid))
            {
                return LanguageDataType.GUID;
            }

            return LanguageDataType.OBJECT;
        }
    }

    /// <summary>
    /// One named alternative of a field, whose schema is exported from the variant property's type.
    /// </summary>
    public sealed class LanguageVariant
    {
        public string Name { get; set; } = null!;

        public LanguageSchema Schema { get; set; } = null!;
    }
}
