/*
 * Produces a more specific schema binding from a base binding and the YAML nodes around the
 * cursor, returning a new binding rather than changing the base one. Refine first recovers a
 * schema from the parent when the binding has none and the active node is a key without a colon.
 * It then swaps in a polymorphic variant chosen by a discriminator read from the parent mapping's
 * children. Next it hides child schemas whose own discriminator is absent or unmatched, and
 * finally it descends into the child named by the active node's key.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Contracts;
using SELDANOR.WhaleRider.Types.Schema;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELDANOR.WhaleRider.Lang.Core
{
  public sealed class SchemaBindingRefiner : ISchemaBindingRefiner
  {
    private readonly IRSLogger _logger;

    public SchemaBindingRefiner(IRSLogger logger)
    {
      _logger = logger;
    }

   
    public SchemaBinding Refine(SchemaRefinementContext context)
    {
      // A null context, or one without a base binding, yields null. A binding that no step can
      // refine is returned as the same instance.
      var baseBinding = context?.BaseBinding;
      if (baseBinding == null)
        return null;

      var baseNode = baseBinding.YamlNode;

      // Owner falls back to the binding's own YAML node, and the active node falls back to the
      // owner. Past this point, owner is read only by the log line.
      var owner = context.OwnerNode ?? baseNode;
      var active = context.ActiveChildNode ?? owner;

      var schema = baseBinding.SchemaNode;

      _logger.Log(RSLogLevel.Debug,
        $"[SchemaBindingRefiner] START | BaseSchema={schema?.Name ?? "NULL"} | " +
        $"OwnerVar={owner?.Variant} OwnerRaw='{owner?.RawText}' | " +
        $"ActiveVar={active?.Variant} ActiveRaw='{active?.RawText}'");

      // ------------------------------------------------------------
      // PARENT SCHEMA RECOVERY (broken weak binding)
      // ------------------------------------------------------------
      if (schema == null)
      {
        bool parentHasSchema = baseBinding.Parent?.SchemaNode != null;
        bool isPartialKey = IsPartialMappingKey(active);

        _logger.Log(RSLogLevel.Debug,
          $"[SchemaBindingRefiner] PartialKey CHECK | HasParentSchema={parentHasSchema} IsPartial={isPartialKey}");

        // Both conditions are needed. A completed key such as "entry:" keeps its null schema,
        // while the partial "entr" borrows the parent's schema so the later steps have something
        // to work on.
        if (parentHasSchema && isPartialKey)
        {
          schema = baseBinding.Parent.SchemaNode;
          _logger.Log(RSLogLevel.Debug,
            $"[SchemaBindingRefiner] PartialKey INHERIT | ParentSchema={schema.Name}");
        }
      }

      if (schema == null)
      {
        _logger.Log(RSLogLevel.Debug,
          $"[SchemaBindingRefiner] END | FinalSchema=NULL (no recovery possible)");
        // With no schema there is nothing to refine, so the base binding itself comes back
        // unchanged.
        return baseBinding;
      }

      // ------------------------------------------------------------
      // POLYMORPHIC DISCRIMINATOR RESOLUTION
      // ------------------------------------------------------------
      if (schema.DiscriminatorFieldName != null &&
          schema.Variants != null)
      {
        // The discriminator is a sibling of this node, so it is read from the parent's YAML
        // children. A binding without a parent passes null siblings to the lookup.
        var ownerMapping = baseBinding.Parent?.YamlNode;
        List<YamlNode> siblings = ownerMapping != null
      ? ownerMapping.Children
      : null;

        if (DiscriminatorLookup.TryReadFromSiblings(
              siblings,
              schema.DiscriminatorFieldName,
              out var discriminatorValue))
        {
          _logger.Log(RSLogLevel.Debug,
            $"[SchemaBindingRefiner] Discriminator VALUE | '{discriminatorValue}'");

          // A value with no entry in Variants leaves the base polymorphic schema in place and only
          // logs a miss.
          if (schema.Variants.TryGetValue(discriminatorValue, out var variantSchema))
          {
            _logger.Log(RSLogLevel.Debug,
              $"[SchemaBindingRefiner] Polymorphic HIT | {schema.Name} → {variantSchema.Name}");

            schema = variantSchema;
          }
          else
          {
            _logger.Log(RSLogLevel.Debug,
              $"[SchemaBindingRefiner] Polymorphic MISS | No variant for '{discriminatorValue}'");
          }
        }
        else
        {
          _logger.Log(RSLogLevel.Debug,
            $"[SchemaBindingRefiner] Polymorphic SKIP | Discriminator '{schema.DiscriminatorFieldName}' not found on owning mapping");
        }
      }

      // Runs on every non-null schema, including one just replaced by its variant, and may return
      // a trimmed copy.
      schema = ProjectPolymorphicChildVisibility(schema, baseBinding);

      // ------------------------------------------------------------
      // INLINE MAPPING KEY REFINEMENT
      // ------------------------------------------------------------
      if (YamlNodeSemantics.TryGetKey(active, out var key))
      {
        _logger.Log(RSLogLevel.Debug,
          $"[SchemaBindingRefiner] InlineKey CHECK | Key='{key}' | Schema={schema.Name}");

        // Example: an active key "take_profit" on a schema whose Children contain "take_profit"
        // makes that child the final schema. An unknown key keeps the current schema.
        if (schema.Children != null &&
            schema.Children.TryGetValue(key, out var child))
        {
          _logger.Log(RSLogLevel.Debug,
            $"[SchemaBindingRefiner] InlineKey HIT | {schema.Name} → {child.Name}");

          schema = child;
        }
        else
        {
          _logger.Log(RSLogLevel.Debug,
            $"[SchemaBindingRefiner] InlineKey MISS | Key='{key}'");
        }
      }
      else
      {
        _logger.Log(RSLogLevel.Debug,
          $"[SchemaBindingRefiner] InlineKey SKIP | No key detected");
      }

      _logger.Log(RSLogLevel.Debug,
        $"[SchemaBindingRefiner] END | FinalSchema={schema.Name}");

      // Node links, state and active variant are copied from the base binding, and only SchemaNode
      // differs.
      return new SchemaBinding
      {
        YamlNode = baseBinding.YamlNode,
        Parent = baseBinding.Parent,
        Children = baseBinding.Children,
        SchemaNode = schema,
        State = baseBinding.State,
        ActiveVariant = baseBinding.ActiveVariant
      };
    }

    /// <summary>
    /// Returns the schema as given unless a mapping child is polymorphic and its discriminator,
    /// read from the binding's own YAML children, is missing or names no known variant. Such
    /// children are dropped from a copy of Children, and a new SchemaNode wraps that copy.
    /// </summary>
    private static SchemaNode ProjectPolymorphicChildVisibility(
    SchemaNode schema,
    SchemaBinding binding)
    {
      if (schema.StructureKind != SchemaStructureKind.Mapping ||
          schema.Children == null ||
          schema.Children.Count == 0)
      {
        return schema;
      }

      // Stays null until the first removal, so nothing is allocated when no child is dropped.
      // Removing from the copy leaves the shared schema's dictionary untouched and keeps the
      // foreach over schema.Children valid.
      Dictionary<string, SchemaNode> projectedChildren = null;

      foreach (var pair in schema.Children)
      {
        var child = pair.Value;
        if (child.DiscriminatorFieldName == null || child.Variants == null)
          continue;

        if (!DiscriminatorLookup.TryReadFromSiblings(
              binding.YamlNode?.Children,
              child.DiscriminatorFieldName,
              out var discriminatorValue))
        {
          if (projectedChildren == null)
            projectedChildren = schema.Children.ToDictionary(x => x.Key, x => x.Value);

          projectedChildren.Remove(pair.Key);
          continue;
        }

        if (!child.Variants.ContainsKey(discriminatorValue))
        {
          if (projectedChildren == null)
            projectedChildren = schema.Children.ToDictionary(x => x.Key, x => x.Value);

          projectedChildren.Remove(pair.Key);
        }
      }

      if (projectedChildren == null)
        return schema;

      return new SchemaNode
      {
        Name = schema.Name,
        StructureKind = schema.StructureKind,
        Children = projectedChildren,
        ItemSchema = schema.ItemSchema,
        Description = schema.Description,
        DiscriminatorFieldName = schema.DiscriminatorFieldName,
        Variants = schema.Variants
      };
    }

    /// <summary>
    /// True only for a MappingKey node whose raw text has no colon yet, such as "entr" while
    /// typing, as opposed to "entry:". Null raw text counts as having no colon.
    /// </summary>
    private static bool IsPartialMappingKey(YamlNode node)
    {
      if (node == null)
        return false;

      if (node.Variant != YamlNodeVariant.MappingKey)
        return false;

      var raw = node.RawText ?? string.Empty;

      return raw.IndexOf(':') < 0;
    }
  }
}
