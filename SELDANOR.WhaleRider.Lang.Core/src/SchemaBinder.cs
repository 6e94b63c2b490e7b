/*
 * Pairs each YAML node with the schema node it stands for by walking the YAML tree and the schema
 * together, producing one SchemaBinding per visited YAML node in a tree of the same shape. Bind
 * starts the recursion with a single line index that every BindNode call fills in. BindNode
 * chooses a variant when the schema is polymorphic, works out the schema that applies, records the
 * binding and then descends into child nodes. For each child, ResolveChildSchema picks the child's
 * schema from the applied parent schema. Where no schema can be found, the node still gets a
 * binding with a null schema and the walk stops at it.
 */
using SELDANOR.Framework.Common.Types.Interfaces;

using System.Collections.Generic;
using System.Linq;

namespace SELDANOR.WhaleRider.Lang.Core
{
    /// <summary>
    /// A binder walks a YAML expression tree and produces a structurally aligned
    /// binding tree with the exact same shape as YamlNode with all the schema information
    /// </summary>
    public sealed class SchemaBinder : ISchemaBinder
    {
        private readonly IRSLogger _logger;

        public SchemaBinder(IRSLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The same dictionary is passed through the whole recursion, so one line can hold several
        /// bindings, for example a key node and its value node. ToDictionary builds a new outer
        /// dictionary but casts the existing lists rather than copying them.
        /// </summary>
        public SchemaBindingContext Bind(YamlNode yamlRoot, SchemaNode schemaDocumentRoot)
        {
            _logger.Log(RSLogLevel.Info, $"[SchemaBinder] START | RootSchema={schemaDocumentRoot?.Name}");

            var byLine = new Dictionary<int, List<SchemaBinding>>();

            // A null parent marks this binding as the root.
            var rootBinding = BindNode(yamlRoot, schemaDocumentRoot, null, byLine);

            _logger.Log(RSLogLevel.Info, $"[SchemaBinder] END | LinesBound={byLine.Count}");

            return new SchemaBindingContext
            {
                Root = rootBinding,
                ByLine = byLine.ToDictionary(kvp => kvp.Key, kvp => (IReadOnlyList<SchemaBinding>)kvp.Value)
            };
        }

        private SchemaBinding BindNode(
            YamlNode yamlNode,
            SchemaNode schemaNode,
            SchemaBinding parent,
            Dictionary<int, List<SchemaBinding>> byLine)
        {
            _logger.Log(
                RSLogLevel.Info,
                $"[SchemaBinder] ENTER | Line={yamlNode?.Line} " +
                $"Variant={yamlNode?.Variant} " +
                $"RawText='{yamlNode?.RawText}' " +
                $"Schema={(schemaNode?.Name ?? "NULL")} " +
                $"ParentSchema={(parent?.SchemaNode?.Name ?? "NULL")}"
            );

            var activeVariant = default(SchemaNode);
            // State stays RESOLVED unless the schema is polymorphic, meaning it has both a
            // discriminator field name and a variant table.
            var state = SchemaBindingState.RESOLVED;

            if
            (
                (schemaNode != null) &&
                (schemaNode.DiscriminatorFieldName != null) &&
                (schemaNode.Variants != null)
            )
            {
                // Example with a discriminator field "kind" and variants "a" and "b": a sibling
                // "kind: a" selects variant "a" and stays RESOLVED. No sibling value gives
                // UNRESOLVED, and "kind: c" gives INVALID, with activeVariant left null in both
                // cases.
                var discriminatorValue = TryResolveDiscriminatorValue
                (
                    yamlNode,
                    schemaNode.DiscriminatorFieldName
                );

                _logger.Log
                (
                    RSLogLevel.Info,
                    $"[SchemaBinder] DiscriminatorCheck | Field={schemaNode.DiscriminatorFieldName} " +
                    $"Value={discriminatorValue ?? "NULL"}"
                );
                if (discriminatorValue == null)
                {
                    state = SchemaBindingState.UNRESOLVED;
                }
                else if (!schemaNode.Variants.TryGetValue(discriminatorValue, out activeVariant))
                {
                    state = SchemaBindingState.INVALID;
                }
            }
            var effectiveSchema = default(SchemaNode);

            // A field whose own structure is UNKNOWN is projected. It keeps its name, description,
            // discriminator and variants, but takes its structure, children and item schema from
            // the variant. Children then resolve against the variant, while the materializer can
            // still find the binding by the field's name.
            if
            (
                (activeVariant != null) &&
                (schemaNode != null) &&
                (schemaNode.StructureKind == Types.Schema.SchemaStructureKind.UNKNOWN)
            )
            {
                _logger.Log
                (
                    RSLogLevel.Info,
                    $"[SchemaBinder] VariantProjection | Field={schemaNode.Name} " +
                    $"Variant={activeVariant.Name}"
                );
                effectiveSchema = new SchemaNode
                {
                    Name = schemaNode.Name,

                    StructureKind = activeVariant.StructureKind,
                    Children = activeVariant.Children,
                    ItemSchema = activeVariant.ItemSchema,

                    Description = schemaNode.Description,
                    DiscriminatorFieldName = schemaNode.DiscriminatorFieldName,

                    Variants = schemaNode.Variants
                };
            }
            else
            {
                // With no variant this is the original schema, which may be null.
                effectiveSchema = activeVariant ?? schemaNode;
            }

            var binding = new SchemaBinding
            {
                YamlNode = yamlNode,
                SchemaNode = effectiveSchema,
                Parent = parent,
                Children = new List<SchemaBinding>(),
                State = state,
                ActiveVariant = activeVariant
            };
            _logger.Log(
                RSLogLevel.Info,
                $"[SchemaBinder] BIND | Line={yamlNode?.Line} " +
                $"Schema={(effectiveSchema?.Name ?? "NULL")} " +
                $"State={state}"
            );

            // Only nodes that VariantUtils.IsBindable accepts go into the line index, but every
            // node still appears in the tree.
            if (VariantUtils.IsBindable(yamlNode))
            {
                if (!byLine.TryGetValue(yamlNode.Line, out var list))
                {
                    list = new List<SchemaBinding>();
                    byLine[yamlNode.Line] = list;
                }
                list.Add(binding);
            }

            // A node with no schema becomes a leaf, so none of the YAML below it gets a binding.
            if (effectiveSchema == null)
            {
                return binding;
            }

            if (effectiveSchema.StructureKind == Types.Schema.SchemaStructureKind.SCALAR)
            {
                // A scalar schema normally ends the descent. A sequence item that has children is
                // the exception: its value sits in a child node, which MaterializeSequenceItem
                // later reads.
                var isSequenceItemWrapper =
                    (yamlNode != null) &&
                    VariantUtils.IsSequenceItem(yamlNode) &&
                    ((yamlNode.Children?.Count ?? 0) > 0);

                if (!isSequenceItemWrapper)
                {
                    return binding;
                }
            }

            // A polymorphic field without a chosen variant (UNRESOLVED or INVALID) is not
            // descended into, because its children's schema cannot be known.
            if
            (
                (schemaNode != null) &&
                (schemaNode.DiscriminatorFieldName != null) &&
                (activeVariant == null)
            )
            {
                return binding;
            }

            if (yamlNode.Children == null || yamlNode.Children.Count == 0)
            {
                return binding;
            }

            foreach (var childYaml in yamlNode.Children)
            {
                // Children resolve against effectiveSchema, so a projected field uses the
                // variant's children and item schema.
                var childSchema = ResolveChildSchema(effectiveSchema, childYaml);

                var childBinding = BindNode(
                    childYaml,
                    childSchema,
                    binding,
                    byLine
                );

                ((List<SchemaBinding>)binding.Children).Add(childBinding);
            }

            return binding;
        }
        /// <summary>
        /// The discriminator is read from the polymorphic node's siblings, meaning the other
        /// children of its parent. A node without a parent, such as the root, yields null and
        /// becomes UNRESOLVED.
        /// </summary>
        private static string TryResolveDiscriminatorValue
        (
            YamlNode polymorphicNode,
            string discriminatorFieldName
        )
        {
            if ((polymorphicNode?.Parent?.Children == null))
            {
                return null;
            }

            return DiscriminatorLookup.TryReadFromSiblings
            (
                polymorphicNode.Parent.Children,
                discriminatorFieldName,
                out var value
            )
                ? value!
                : null!;
        }

        /// <summary>
        /// The checks run in order. A scalar child under a scalar schema reuses that schema, which
        /// covers the value inside a sequence-item wrapper. A sequence item gets ItemSchema. A
        /// mapping node is looked up by its key in the parent's children. Anything else gets null.
        /// </summary>
        private SchemaNode ResolveChildSchema(SchemaNode parentSchema, YamlNode childNode)
        {
            if (parentSchema == null) return null;

            if
            (
                (parentSchema.StructureKind == Types.Schema.SchemaStructureKind.SCALAR) &&
                (childNode != null) &&
                VariantUtils.IsScalar(childNode)
            )
            {
                return parentSchema;
            }
            if (VariantUtils.IsSequenceItem(childNode))
            {
                return parentSchema.ItemSchema;
            }

            if
            (
                (VariantUtils.IsMapping(childNode)) &&
                YamlNodeSemantics.TryGetKey(childNode, out var key) &&
                (parentSchema.Children != null) &&
                parentSchema.Children.TryGetValue(key, out var childSchema)
            )
            {
                return childSchema;
            }

            return null;
        }
    }
}
