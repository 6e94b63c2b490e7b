/*
 * Turns the attribute-annotated CLR type graph rooted at WhaleRiderRoot into a tree of SchemaNode
 * records by reflecting over public instance properties. Build creates a mapping node for the root
 * and fills its Children through BuildMappingChildren. That method hands each SchemaField-marked
 * property to BuildSchemaNodeFromField, which branches into discriminated mappings, scalar leaves,
 * sequences or nested mappings and recurses through BuildVariants, BuildSequenceItemSchema and
 * GetOrBuildMappingSchema. Nested mapping types are built once and reused from a per-instance
 * cache. A set of types under construction stops recursion on cyclic type graphs. Value kinds,
 * scopes, domains, descriptions and enum values come from attributes and type checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Contracts;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Definitions.Context;
using SELDANOR.WhaleRider.Types.Schema;
using SELDANOR.WhaleRider.Types.Utils;

namespace SELDANOR.WhaleRider.Lang.Core
{
    public sealed class WhaleRiderSchemaBuilder : ISchemaBuilder
    {
        private readonly IRSLogger _logger;

        /// <summary>
        /// Keyed by effective CLR type, it holds the mapping node first built for each type. Later
        /// fields of that type get a renamed, reparented copy and do not trigger another reflection
        /// walk. The cache lives as long as the builder, so it persists across repeated Build
        /// calls.
        /// </summary>
        private readonly Dictionary<Type, SchemaNode> _mappingCache = new();
        /// <summary>
        /// Types whose properties are being enumerated right now, so a type reached again through
        /// its own properties stops recursing instead of overflowing the stack.
        /// </summary>
        private readonly HashSet<Type> _buildStack = new();

        public WhaleRiderSchemaBuilder(IRSLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The root node is created directly, not through GetOrBuildMappingSchema, so it is never
        /// cached. Its Children dictionary is filled in place, and the cast holds because
        /// CreateMappingPlaceholder always supplies a Dictionary.
        /// </summary>
        public SchemaNode Build()
        {
            Type root = typeof(WhaleRiderRoot).Effective();

            _logger.Log(RSLogLevel.Information, $"SchemaBuilder START | Root={root.FullName}", false);

            SchemaNode rootNode = CreateMappingPlaceholder("ROOT", root, null);

            BuildMappingChildren(rootNode, root, (Dictionary<string, SchemaNode>)rootNode.Children!);

            // The count covers only the root's direct SchemaField properties, not nested nodes.
            _logger.Log(RSLogLevel.Information, $"SchemaBuilder END | RootChildren={rootNode.Children.Count}", false);

            return rootNode;
        }

        // -------------------------------------------------
        // Mapping children
        // -------------------------------------------------

        private void BuildMappingChildren(SchemaNode parent, Type clrType,
            IDictionary<string, SchemaNode> target)
        {
            // Add returns false for a type already being walked. Returning then leaves the target
            // as passed in, which ends cycles the mapping cache does not catch, such as the
            // uncached root type reappearing among its own descendants.
            if (!_buildStack.Add(clrType))
                return;

            // The finally block removes the type even if a nested build throws, so the stack only
            // holds types on the active call path.
            try
            {
                foreach (PropertyInfo prop in clrType
                             .GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    // With inherit set to false, only attributes declared on this property count.
                    // Properties without SchemaField are left out of the schema.
                    SchemaFieldAttribute? fieldAttr = prop.GetCustomAttribute<SchemaFieldAttribute>(false);
                    if (fieldAttr is null)
                        continue;

                    SchemaNode node = BuildSchemaNodeFromField(parent, fieldAttr.Name,
                        fieldAttr, prop, prop.PropertyType);

                    // Children are keyed by schema name, not property name. If two properties
                    // share a schema name, only the one enumerated last survives.
                    target[node.Name] = node;
                }
            }
            finally
            {
                _buildStack.Remove(clrType);
            }
        }

        // -------------------------------------------------
        // Scalar field
        // -------------------------------------------------

        private SchemaNode BuildSchemaNodeFromField(
            SchemaNode? parent,
            string schemaName,
            SchemaFieldAttribute fieldAttr,
            MemberInfo member,
            Type clrValueType)
        {
            // ── 1. Read envelope metadata from the property/repo itself ──────────
            IReadOnlySet<string> scopes = ExtractScopes(member);
            // Unlike scopes, which are an empty set when absent, domains are null when absent or
            // empty.
            IReadOnlySet<DataDomain>? domains = ExtractAllowedDomains(member);
            string? description = ExtractDescription(member);

            // The kind is computed before branching so the discriminated, scalar and sequence
            // nodes all carry it. The Mapping branch does not use it.
            SchemaValueKind valueKind = DeriveValueKind(fieldAttr, clrValueType);

            // The discriminator is checked before Kind, so a SchemaDiscriminator attribute makes
            // the field a discriminated mapping whatever SchemaField.Kind says.
            SchemaDiscriminatorAttribute? discriminator =
                member.GetCustomAttribute<SchemaDiscriminatorAttribute>(false);

            // ── 2. Discriminated mapping (@DiscriminatedMapping property) ────────
            if (discriminator is not null)
            {
                // discNode is built first with Variants null so that BuildVariants can pass it as
                // the parent of each variant. The variants are then attached through a with-copy.
                SchemaNode discNode = new SchemaNode
                {
                    Name = schemaName,
                    ClrType = clrValueType.Effective(),
                    Parent = parent,
                    StructureKind = SchemaStructureKind.DiscriminatedMapping,
                    ValueKind = valueKind,
                    IsRequired = fieldAttr.IsRequired,
                    Precedence = fieldAttr.Precedence,
                    IsExpression = fieldAttr.IsExpression,
                    IsIdentifier = fieldAttr.IsIdentifier,
                    DiscriminatorFieldName = discriminator.Name,
                    Variants = null,
                    Scopes = scopes,
                    AllowedDomains = domains,
                    Description = description,
                    Children = null,
                    ItemSchema = null,
                    EnumDefinition = null
                };

                IReadOnlyDictionary<string, SchemaNode> variants =
                    BuildVariants(discNode, clrValueType);

                return discNode with { Variants = variants };
            }

            // ── 3. Scalar leaf ───────────────────────────────────────────────────
            if (fieldAttr.Kind == SchemaStructureKind.Scalar)
            {
                // Enum leaves get their member list from BuildEnumDefinition; every other leaf
                // kind leaves EnumDefinition null.
                return new SchemaNode
                {
                    Name = schemaName,
                    ClrType = clrValueType.Effective(),
                    Parent = parent,
                    StructureKind = SchemaStructureKind.Scalar,
                    ValueKind = valueKind,
                    IsRequired = fieldAttr.IsRequired,
                    Precedence = fieldAttr.Precedence,
                    IsExpression = fieldAttr.IsExpression,
                    IsIdentifier = fieldAttr.IsIdentifier,
                    DiscriminatorFieldName = null,
                    Variants = null,
                    Scopes = scopes,
                    AllowedDomains = domains,
                    Description = description,
                    Children = null,
                    ItemSchema = null,
                    EnumDefinition = valueKind == SchemaValueKind.ENUM
                        ? BuildEnumDefinition(clrValueType)
                        : null
                };
            }

            // ── 4. Sequence ──────────────────────────────────────────────────────
            if (fieldAttr.Kind == SchemaStructureKind.Sequence)
            {
                SchemaNode seqNode = new SchemaNode
                {
                    Name = schemaName,
                    ClrType = clrValueType.Effective(),
                    Parent = parent,
                    StructureKind = SchemaStructureKind.Sequence,
                    ValueKind = valueKind,
                    IsRequired = fieldAttr.IsRequired,
                    Precedence = fieldAttr.Precedence,
                    IsExpression = fieldAttr.IsExpression,
                    IsIdentifier = fieldAttr.IsIdentifier,
                    DiscriminatorFieldName = null,
                    Variants = null,
                    Scopes = scopes,
                    AllowedDomains = domains,
                    Description = description,
                    Children = null,
                    ItemSchema = null,
                    EnumDefinition = null
                };

                // The item schema is derived from the element type, gets seqNode as its parent and
                // copies its scopes and domains, so seqNode must exist first.
                SchemaNode? itemSchema = BuildSequenceItemSchema(seqNode, schemaName,
                    clrValueType, fieldAttr);

                return seqNode with { ItemSchema = itemSchema };
            }

            // ── 5. Non-discriminated mapping ─────────────────────────────────────
            if (fieldAttr.Kind == SchemaStructureKind.Mapping)
            {
                // Reuses the cached node for this type, renamed to the field's schema name. The
                // field's required flag, precedence, description, scopes and domains replace the
                // type-level values, while IsExpression and IsIdentifier keep the cached node's
                // values.
                SchemaNode mapNode = GetOrBuildMappingSchema(clrValueType, schemaName, parent);
                return mapNode with
                {
                    IsRequired = fieldAttr.IsRequired,
                    Precedence = fieldAttr.Precedence,
                    Description = description,
                    Scopes = scopes,
                    AllowedDomains = domains
                };
            }

            // Reached for any Kind other than Scalar, Sequence or Mapping when the field has no
            // discriminator.
            throw new InvalidOperationException(
                $"Unhandled SchemaStructureKind: {fieldAttr.Kind}");
        }

        // -------------------------------------------------
        // Discriminated variants
        // -------------------------------------------------

        private IReadOnlyDictionary<string, SchemaNode> BuildVariants(
            SchemaNode parent, Type repoType)
        {
            // Only properties marked SchemaVariant on the effective type become variants, keyed by
            // the attribute's name. A later duplicate name overwrites an earlier one.
            Type effective = repoType.Effective();
            Dictionary<string, SchemaNode> variants = new();

            foreach (PropertyInfo prop in effective
                         .GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                SchemaVariantAttribute? variantAttr =
                    prop.GetCustomAttribute<SchemaVariantAttribute>(false);
                if (variantAttr is null)
                    continue;

                string variantKey = variantAttr.Name;
                Type childType = prop.PropertyType;

                SchemaNode variantNode;

                // Class-typed properties other than string become nested mapping variants. Enums,
                // numbers, booleans, strings and other non-class types become scalar leaves.
                if (IsComplexObject(childType))
                {
                    // The discriminated node is the parent, so a cached mapping comes back as a
                    // copy reparented under it and named after the variant key.
                    variantNode = GetOrBuildMappingSchema(childType, variantKey, parent);
                    // Apply property-level envelope on top of repo-level metadata
                    variantNode = variantNode with
                    {
                        Scopes = ExtractScopes(prop),
                        AllowedDomains = ExtractAllowedDomains(prop),
                        Description = ExtractDescription(prop)
                    };
                }
                else
                {
                    // Scalar variant (e.g. AND(ExpressionLexicalAtom))
                    SchemaValueKind childKind = DeriveValueKind(null, childType);
                    // There is no SchemaField attribute here, so DeriveValueKind decides from the
                    // type alone. Scalar variants are never required, never expressions or
                    // identifiers, and get precedence int.MaxValue.
                    variantNode = new SchemaNode
                    {
                        Name = variantKey,
                        ClrType = childType.Effective(),
                        Parent = parent,
                        StructureKind = SchemaStructureKind.Scalar,
                        ValueKind = childKind,
                        IsRequired = false,
                        Precedence = int.MaxValue,
                        IsExpression = false,
                        IsIdentifier = false,
                        DiscriminatorFieldName = null,
                        Variants = null,
                        Scopes = ExtractScopes(prop),
                        AllowedDomains = ExtractAllowedDomains(prop),
                        Description = ExtractDescription(prop),
                        Children = null,
                        ItemSchema = null,
                        EnumDefinition = childKind == SchemaValueKind.ENUM
                            ? BuildEnumDefinition(childType)
                            : null
                    };
                }

                variants[variantKey] = variantNode;
            }

            return variants;
        }

        // -------------------------------------------------
        // Unified mapping schema builder
        // -------------------------------------------------

        private SchemaNode GetOrBuildMappingSchema(Type clrType, string name, SchemaNode? parent)
        {
            Type effective = clrType.Effective();

            // A cache hit returns a with-copy carrying the caller's name and parent. Being a
            // shallow copy, it shares the cached node's Children dictionary and other references.
            if (_mappingCache.TryGetValue(effective, out SchemaNode? cached))
                return cached with { Parent = parent, Name = name };

            SchemaNode placeholder = CreateMappingPlaceholder(name, effective, parent);
            // The placeholder is cached before its children are built. A property that refers back
            // to this type during the build therefore gets a copy sharing this placeholder's
            // Children dictionary, which the next line fills in place.
            _mappingCache[effective] = placeholder;

            BuildMappingChildren(placeholder, effective, (Dictionary<string, SchemaNode>)placeholder.Children!);

            return placeholder;
        }

        // -------------------------------------------------
        // Node construction helpers
        // -------------------------------------------------

        private SchemaNode CreateMappingPlaceholder(string name, Type clrType, SchemaNode? parent)
        {
            // Mapping nodes start required, with value kind NONE, precedence int.MaxValue, an
            // empty scope set and an empty Children dictionary for BuildMappingChildren to fill.
            return new SchemaNode
            {
                Name = name,
                ClrType = clrType,
                Parent = parent,
                StructureKind = SchemaStructureKind.Mapping,
                ValueKind = SchemaValueKind.NONE,
                IsRequired = true,
                Precedence = int.MaxValue,
                IsExpression = false,
                IsIdentifier = false,
                DiscriminatorFieldName = null,
                Variants = null,
                Scopes = new HashSet<string>(),
                AllowedDomains = null,
                Description = null,
                Children = new Dictionary<string, SchemaNode>(),
                ItemSchema = null,
                EnumDefinition = null
            };
        }

        /// <summary>
        /// Deep-copies a node tree under a new name and parent. Scope and domain sets are copied
        /// into new sets, and an empty domain set becomes null. Children, the item schema and
        /// variants are cloned recursively, each keeping its own name and source key.
        /// </summary>
        private SchemaNode CloneSchemaTree(SchemaNode source, string name, SchemaNode? parent)
        {
            SchemaNode node = source with
            {
                Name = name,
                Parent = parent,
                Children = null,
                ItemSchema = null,
                Variants = null,
                Scopes = source.Scopes is null
                    ? null
                    : new HashSet<string>(source.Scopes),
                AllowedDomains = source.AllowedDomains is null or { Count: 0 }
                    ? null
                    : new HashSet<DataDomain>(source.AllowedDomains)
            };

            if (source.Children is not null)
            {
                Dictionary<string, SchemaNode> children = new();
                foreach (KeyValuePair<string, SchemaNode> kv in source.Children)
                    children[kv.Key] = CloneSchemaTree(kv.Value, kv.Value.Name, node);
                node = node with { Children = children };
            }

            if (source.ItemSchema is not null)
                node = node with
                {
                    ItemSchema = CloneSchemaTree(source.ItemSchema, source.ItemSchema.Name, node)
                };

            if (source.Variants is not null)
            {
                Dictionary<string, SchemaNode> variants = new();
                foreach (KeyValuePair<string, SchemaNode> kv in source.Variants)
                    variants[kv.Key] = CloneSchemaTree(kv.Value, kv.Value.Name, node);
                node = node with { Variants = variants };
            }

            return node;
        }

        private SchemaNode? BuildSequenceItemSchema(
            SchemaNode sequenceNode,
            string sequenceName,
            Type sequenceType,
            SchemaFieldAttribute fieldAttr)
        {
            // Types that are neither arrays nor generic give null here, and the sequence node then
            // keeps ItemSchema null.
            Type? elementType = GetSequenceElementType(sequenceType);
            if (elementType is null)
                return null;

            // Propagate scopes and domains from the sequence node to the item node,
            // so item-level completions are also gated on the sequence's metadata.
            HashSet<string>? scopes = sequenceNode.Scopes is null
                ? null
                : new HashSet<string>(sequenceNode.Scopes);

            // Empty domain sets collapse to null, the same shape ExtractAllowedDomains returns
            // when no domains are declared.
            HashSet<DataDomain>? domains = sequenceNode.AllowedDomains is null or { Count: 0 }
                ? null
                : new HashSet<DataDomain>(sequenceNode.AllowedDomains);

            if (IsComplexObject(elementType))
            {
                // Complex elements reuse the element type's mapping schema, named after the
                // sequence. For example, a sequence named LEGS gets an item named LEGS_ITEM,
                // parented under the sequence node.
                SchemaNode itemMapping = GetOrBuildMappingSchema(elementType,
                    sequenceName + "_ITEM", sequenceNode);

                // Copied field by field so the item takes the sequence's scopes and domains
                // instead of the element type's, while sharing its children, variants and item
                // schema by reference.
                return new SchemaNode
                {
                    Name = itemMapping.Name,
                    ClrType = itemMapping.ClrType,
                    Parent = itemMapping.Parent,
                    StructureKind = itemMapping.StructureKind,
                    ValueKind = itemMapping.ValueKind,
                    IsRequired = itemMapping.IsRequired,
                    Precedence = itemMapping.Precedence,
                    IsExpression = itemMapping.IsExpression,
                    IsIdentifier = itemMapping.IsIdentifier,
                    DiscriminatorFieldName = itemMapping.DiscriminatorFieldName,
                    Variants = itemMapping.Variants,
                    Scopes = scopes,
                    AllowedDomains = domains,
                    Description = itemMapping.Description,
                    Children = itemMapping.Children,
                    ItemSchema = itemMapping.ItemSchema,
                    EnumDefinition = itemMapping.EnumDefinition
                };
            }

            // The sequence field's own attribute is passed in, so IsExpression or IsIdentifier on
            // the sequence makes each scalar item an expression or an identifier.
            SchemaValueKind valueKind = DeriveValueKind(fieldAttr, elementType);

            // Scalar items are always required and have no description. Their parent is the
            // sequence node itself.
            return new SchemaNode
            {
                Name = sequenceName + "_ITEM",
                ClrType = elementType.Effective(),
                Parent = sequenceNode,
                StructureKind = SchemaStructureKind.Scalar,
                ValueKind = valueKind,
                IsRequired = true,
                IsExpression = fieldAttr.IsExpression,
                IsIdentifier = fieldAttr.IsIdentifier,
                DiscriminatorFieldName = null,
                Variants = null,
                Scopes = scopes,
                AllowedDomains = domains,
                Description = null,
                Children = null,
                ItemSchema = null,
                EnumDefinition = valueKind == SchemaValueKind.ENUM
                    ? BuildEnumDefinition(elementType)
                    : null
            };
        }

        // -------------------------------------------------
        // Metadata extraction
        // -------------------------------------------------

        private static IReadOnlySet<string> ExtractScopes(MemberInfo member)
        {
            // Scopes are trimmed and blank entries dropped. For example, " core ", "" and "core"
            // yield the single scope core. With no attribute or no scopes the result is an empty
            // set, never null.
            SchemaScopeAttribute? attr = member.GetCustomAttribute<SchemaScopeAttribute>(false);

            if (attr?.Scopes is null || attr.Scopes.Count == 0)
                return new HashSet<string>();

            return new HashSet<string>(
                attr.Scopes
                    .Select(s => s.Trim())
                    .Where(s => s.Length > 0));
        }

        private static IReadOnlySet<DataDomain>? ExtractAllowedDomains(MemberInfo? member)
        {
            if (member is null)
                return null;

            SchemaAllowedDomainsAttribute? attr =
                member.GetCustomAttribute<SchemaAllowedDomainsAttribute>(false);

            // Absent or empty domain lists give null, not an empty set.
            if (attr?.Domains is null || attr.Domains.Count == 0)
                return null;

            // If the attribute already exposes an IReadOnlySet, that same instance is returned
            // without copying; otherwise the domains are copied into a new HashSet.
            return attr.Domains as IReadOnlySet<DataDomain>
                   ?? new HashSet<DataDomain>(attr.Domains);
        }

        private static string? ExtractDescription(MemberInfo member)
        {
            // Only a DescriptionAttribute declared directly on the member counts; without one the
            // result is null.
            return member.GetCustomAttribute<DescriptionAttribute>(false)?.Description;
        }

        // -------------------------------------------------
        // Kind derivation
        // -------------------------------------------------

        private static SchemaValueKind DeriveValueKind(SchemaFieldAttribute? attr, Type clrType)
        {
            // Attribute flags win over the CLR type, and expression wins over identifier, so an
            // int field marked IsExpression yields EXPRESSION. With a null attribute, as for
            // scalar variants, only the type decides.
            if (attr?.IsExpression == true)
                return SchemaValueKind.EXPRESSION;

            if (attr?.IsIdentifier == true)
                return SchemaValueKind.IDENTIFIER;

            Type effective = clrType.Effective();

            // Checks run in this order on the effective type. A type matching none of them, string
            // included, is treated as STRING.
            if (TypeUnwrap.IsEnum(effective)) return SchemaValueKind.ENUM;
            if (effective.IsBoolean()) return SchemaValueKind.BOOLEAN;
            if (effective.IsInteger()) return SchemaValueKind.INTEGER;
            if (effective.IsFloat()) return SchemaValueKind.FLOAT;
            if (effective.IsDuration()) return SchemaValueKind.DURATION;
            if (effective.IsTime()) return SchemaValueKind.TIME;
            return SchemaValueKind.STRING;
        }

        // -------------------------------------------------
        // Enum metadata
        // -------------------------------------------------

        private static EnumDefinition BuildEnumDefinition(Type enumType)
        {
            // The public static fields of an enum type are its members, taken in the order
            // reflection returns them. Each member reads its description and precedence from
            // attributes, and precedence defaults to int.MaxValue.
            Type effective = enumType.Effective();
            return new EnumDefinition
            {
                Name = effective.Name,
                Values = effective
                    .GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Select(f => new EnumValueDefinition
                    {
                        Name = f.Name,
                        Description = f.GetCustomAttribute<DescriptionAttribute>()?.Description,
                        Precedence = f.GetCustomAttribute<FieldPrecedenceAttribute>()?.Precedence
                                     ?? int.MaxValue
                    })
                    .ToList()
            };
        }

        // -------------------------------------------------
        // Type helpers
        // -------------------------------------------------

        private static Type? GetSequenceElementType(Type type)
        {
            // Arrays give their element type, and any generic type gives its first type argument.
            // For example, List<Order> gives Order, while Dictionary<string, Order> gives string.
            if (type.IsArray)
                return type.GetElementType();
            if (type.IsGenericType)
                return type.GetGenericArguments().FirstOrDefault();
            return null;
        }

        private static bool IsComplexObject(Type t)
        {
            // String is a class but is treated as a scalar, so it is excluded before the IsClass
            // check.
            if (t == typeof(string))
                return false;

            Type effective = t.Effective();

            if (TypeUnwrap.IsEnum(effective) ||
                effective.IsInteger() ||
                effective.IsFloat() ||
                effective.IsBoolean())
                return false;

            // After the scalar checks, only class types count as complex, so structs and other
            // value types are handled as scalars.
            return effective.IsClass;
        }
    }
}
