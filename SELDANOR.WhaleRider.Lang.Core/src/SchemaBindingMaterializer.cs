/*
 * Builds typed objects from a finished binding tree by reflection. Materialize creates the root
 * instance and fills each writable property that carries a SchemaFieldAttribute from the child
 * binding whose schema name matches the attribute name, ignoring case. MaterializeValue dispatches
 * on the binding's structure kind to the scalar, mapping or sequence builder, and the mapping and
 * sequence builders call back into it for nested values. Target types are created through
 * Activator.CreateInstance, so they need a public parameterless constructor. Text that cannot be
 * parsed and structure kinds that are not handled raise InvalidOperationException.
 */
using SELDANOR.WhaleRider.Types.Schema;
using SELDANOR.WhaleRider.Types.Utils;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SELDANOR.WhaleRider.Lang.Core
{
    public class SchemaBindingMaterializer : ISchemaBindingMaterializer
    {
        /// <summary>
        /// When two children share a name, the first one in YAML order wins. Properties with no
        /// matching child keep the values the constructor gave them.
        /// </summary>
        public object Materialize(SchemaBinding binding, Type type)
        {
            if (binding == null)
                throw new ArgumentNullException(nameof(binding));

            // Checked up front because Activator.CreateInstance cannot build abstract types or
            // interfaces.
            if (type.IsAbstract || type.IsInterface)
                throw new InvalidOperationException($"Cannot materialize abstract type or interface: {type.FullName}");

            var instance = Activator.CreateInstance(type)!;

            foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!prop.CanWrite)
                    continue;

                var attr = prop.GetCustomAttribute<SchemaFieldAttribute>();
                if (attr is null)
                    continue;

                var childBinding = binding.Children
                    .FirstOrDefault(c => string.Equals(c.SchemaNode?.Name, attr.Name, StringComparison.OrdinalIgnoreCase) == true);

                if (childBinding is not null)
                {
                    var value = MaterializeValue(childBinding, prop.PropertyType);
                    prop.SetValue(instance, value);
                }
            }

            return instance;
        }

        private object MaterializeValue(SchemaBinding binding, Type targetType)
        {
            // UNKNOWN and any other kind throw here, so a polymorphic field whose variant was
            // never resolved cannot be materialized.
            return binding.SchemaNode.StructureKind switch
            {
                Types.Schema.SchemaStructureKind.SCALAR => MaterializeScalar(binding, targetType),
                Types.Schema.SchemaStructureKind.OBJECT => MaterializeMapping(binding, targetType),
                Types.Schema.SchemaStructureKind.SEQUENCE => MaterializeSequence(binding, targetType),

                _ => throw new InvalidOperationException(
                    $"Unsupported structure kind '{binding.SchemaNode.StructureKind}' " +
                    $"for node '{binding.SchemaNode.Name}'")
            };
        }

        /// <summary>
        /// The order of checks matters: an enum target is parsed as an enum even when the schema
        /// marks the value as an expression or identifier. Example: the raw text ' "daily" ' is
        /// trimmed, has its quotes stripped and is parsed case-insensitively into the matching enum
        /// member.
        /// </summary>
        private object? MaterializeScalar(SchemaBinding binding, Type targetType)
        {
            var node = binding.YamlNode;

            if (node == null)
                throw new InvalidOperationException(
                    $"Missing YAML node for scalar '{binding.SchemaNode.Name}'");

            // Extract YAML scalar text
            if (!YamlNodeSemantics.TryGetScalarValue(node, out var raw))
            {
                // A missing value is allowed only for nullable targets
                if (Nullable.GetUnderlyingType(targetType) != null)
                    return null;
                // Nullable.GetUnderlyingType is non-null only for Nullable<T>, so a missing value
                // for a string or other reference-type target also ends up here.
                throw new InvalidOperationException(
                    $"Missing scalar value for '{binding.SchemaNode.Name}'");
            }

            // Example: '  "5"  ' becomes '"5"' after Trim and, for non-expression kinds, '5' after
            // the quote strip. Double quotes are removed before single quotes.
            raw = raw.Trim();

            // Quotes come off as in ScalarValidationRule, so a quoted value builds as the same value
            // unquoted; expression and identifier text is kept as written.
            if (binding.SchemaNode.ValueKind is not (SchemaValueKind.EXPRESSION or SchemaValueKind.IDENTIFIER))
                raw = raw.Trim('"').Trim('\'');

            // Enum.Parse, Convert.ChangeType and the DateTime check below work on valueType, not
            // on targetType as declared.
            var valueType = TypeUnwrap.Effective(targetType);

            // ENUM
            if (TypeUnwrap.IsEnum(targetType))
            {
                return Enum.Parse(valueType, raw, ignoreCase: true);
            }

            if (binding.SchemaNode.ValueKind == SchemaValueKind.EXPRESSION)
            {
                // Keep raw text for later expression parsing
                return raw;
            }

            if (binding.SchemaNode.ValueKind == SchemaValueKind.IDENTIFIER)
            {
                return raw;
            }

            // DURATION
            if (TypeUnwrap.IsDuration(targetType))
            {
                if (!TypeUtilities.TryParseDuration(raw, out TimeSpan duration))
                    throw new InvalidOperationException(
                        $"Invalid duration '{raw}' for '{binding.SchemaNode.Name}'");

                return duration;
            }

            // TIME
            if (TypeUnwrap.IsTime(targetType))
            {
                if (!TypeUtilities.TryParseTime(raw, out DateTimeOffset dto))
                    throw new InvalidOperationException(
                        $"Invalid time '{raw}' for '{binding.SchemaNode.Name}'");

                // A DateTime target receives the UTC form of the parsed offset time.
                if (valueType == typeof(DateTime))
                    return dto.UtcDateTime;

                return dto;
            }

            // BOOLEAN
            if (TypeUnwrap.IsBoolean(targetType))
            {
                // bool.TryParse accepts only "true" or "false" in any letter case, so text such as
                // yes or on throws.
                if (!bool.TryParse(raw, out var b))
                    throw new InvalidOperationException(
                        $"Invalid boolean '{raw}' for '{binding.SchemaNode.Name}'");

                return b;
            }

            // INTEGER or FLOAT
            if (TypeUnwrap.IsInteger(targetType) || TypeUnwrap.IsFloat(targetType))
            {
                // The invariant culture makes "1.5" parse the same way on every machine. Text that
                // is malformed or out of range makes Convert.ChangeType throw its own
                // FormatException or OverflowException.
                return Convert.ChangeType(raw, valueType, CultureInfo.InvariantCulture);
            }

            // STRING (fallback)
            if (valueType == typeof(string))
                return raw;

            throw new InvalidOperationException(
                $"Unsupported scalar type '{valueType.Name}' " +
                $"for schema field '{binding.SchemaNode.Name}'");
        }

        /// <summary>
        /// Runs two passes. The first fills the SchemaFieldAttribute properties from the child
        /// bindings. The second hands this same binding to the one property whose
        /// SchemaVariantAttribute names the active variant, and stops at the first match.
        /// </summary>
        private object MaterializeMapping(SchemaBinding binding, Type targetType)
        {
            var instance = Activator.CreateInstance(targetType)!;

            foreach (var prop in targetType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!prop.CanWrite)
                    continue;

                var fieldAttr = prop.GetCustomAttribute<SchemaFieldAttribute>();
                if (fieldAttr is not null)
                {
                    var childBinding = binding.Children
                        .FirstOrDefault(c => string.Equals(c.SchemaNode?.Name, fieldAttr.Name, StringComparison.OrdinalIgnoreCase) == true);

                    if (childBinding is not null)
                    {
                        var value = MaterializeValue(childBinding, prop.PropertyType);
                        prop.SetValue(instance, value);
                    }

                    continue; // a property can have only one semantic identity
                }
            }

            if (binding.ActiveVariant != null)
            {
                foreach (var prop in targetType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!prop.CanWrite)
                        continue;

                    var variantAttr = prop.GetCustomAttribute<SchemaVariantAttribute>();
                    if (variantAttr is not null &&
                        string.Equals(variantAttr.Name, binding.ActiveVariant.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // The same binding is passed again, so MaterializeValue dispatches on its
                        // schema's structure kind, which after projection is the variant's kind.
                        var value = MaterializeValue(binding, prop.PropertyType);
                        prop.SetValue(instance, value);
                        break;
                    }
                }
            }

            return instance;
        }

        private object MaterializeSequence(SchemaBinding binding, Type targetType)
        {
            // Example: string[] gives string, and List<Step> gives Step. A non-array type needs
            // exactly one generic argument, or Single throws.
            var elementType = targetType.IsArray
                    ? targetType.GetElementType()!
                    : targetType.GenericTypeArguments.Single();

            var list = binding.Children
                .Select(child => MaterializeSequenceItem(child, elementType))
                .ToList();

            // Array targets get a new array holding the items in YAML order. Every other target
            // gets a fresh List<T> of the element type.
            if (targetType.IsArray)
            {
                var array = Array.CreateInstance(elementType, list.Count);
                list.ToArray().CopyTo(array, 0);
                return array;
            }

            var result = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType))!;
            foreach (var item in list)
                result.Add(item);

            return result;
        }

        private object MaterializeSequenceItem(SchemaBinding itemBinding, Type elementType)
        {
            // Example: for '- foo', the item node is a DASH wrapper bound with a scalar schema.
            // Its child was bound with the same schema by ResolveChildSchema, and that child's
            // text is what gets parsed.
            if (itemBinding.SchemaNode.StructureKind == SchemaStructureKind.SCALAR)
            {
                // DASH ("dash": "-") the dash wrapper is structural, not semantic
                if (itemBinding.YamlNode.Variant == YamlNodeVariant.DASH)
                {
                    var valueBinding = itemBinding.Children
                        .FirstOrDefault(c =>
                            c.SchemaNode.StructureKind == SchemaStructureKind.SCALAR);

                    if (valueBinding == null)
                        throw new InvalidOperationException(
                            $"Sequence item '{itemBinding.SchemaNode.Name}' has no scalar value.");

                    return MaterializeScalar(valueBinding, elementType);
                }

                return MaterializeScalar(itemBinding, elementType);
            }

            if (itemBinding.SchemaNode.StructureKind == SchemaStructureKind.OBJECT)
            {
                return MaterializeMapping(itemBinding, elementType);
            }

            // Items of any other structure kind, such as nested sequences, are not handled and
            // throw.
            throw new InvalidOperationException(
                $"Unsupported sequence item structure '{itemBinding.SchemaNode.StructureKind}' " +
                $"for '{itemBinding.SchemaNode.Name}'.");

        }
    }
}
