/*
 * Builds a dotted path string for a schema binding by walking Parent links from the given binding
 * up to the root and collecting one segment per level. Segments are gathered leaf-first, and the
 * root's schema name is added last. A sequence level adds an index segment, found by
 * GetIndexInParent, followed by the sequence's schema name.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.Collections.Generic;
using System.Linq;
using System;

namespace SELDANOR.WhaleRider.Lang.Core
{
  public static class IssuePathBuilder
  {
    public static string Build(
        SchemaBinding currentBinding)
    {
      if (currentBinding == null)
        throw new ArgumentNullException(nameof(currentBinding));

      // A Stack enumerates the last-pushed item first, so string.Join emits the segments
      // root-first even though they are gathered leaf-upward.
      var stack = new Stack<string>();

      var current = currentBinding;

      while (current.Parent != null)
      {
        var parent = current.Parent;

        var parentSchema = parent.SchemaNode;
        var childSchema = current.SchemaNode;

        // -------------------------------------------------------
        // SEQUENCE ITEMS
        // -------------------------------------------------------
        if (parentSchema != null &&
            parentSchema.StructureKind == SchemaStructureKind.Sequence)
        {
          int index = GetIndexInParent(parent, current);

          // For a child at position 2 in a sequence named "take_profit", this pushes "[2]" and
          // then "take_profit", which joins to "...take_profit.[2]". On the next pass the sequence
          // is the child, and its name is not pushed again.
          stack.Push($"[{index}]");

          // Push parent schema name if available
          // (e.g. stops.take_profit)
          if (!string.IsNullOrWhiteSpace(parentSchema.Name))
          {
            stack.Push(parentSchema.Name);
          }

          current = parent;
          continue;
        }

        // -------------------------------------------------------
        // NORMAL MAPPING SEGMENTS
        // -------------------------------------------------------
        if (childSchema != null &&
            childSchema.StructureKind != SchemaStructureKind.Sequence &&
            childSchema.Name?.EndsWith("_ITEM", StringComparison.OrdinalIgnoreCase) != true)
        {
          // Reached only when the parent is not a sequence. A sequence child's name is left out
          // here because the sequence branch already pushed it one level down the walk.
          if (!string.IsNullOrWhiteSpace(childSchema.Name))
          {
            stack.Push(childSchema.Name);
          }
        }

        current = parent;
      }

      // Root schema
      if (current.SchemaNode != null)
      {
        stack.Push(current.SchemaNode.Name);
      }

      return string.Join(".", stack);
    }

    private static int GetIndexInParent(
        SchemaBinding parent,
        SchemaBinding child)
    {
      // A child matched by neither reference nor YAML node also yields 0, the same value as the
      // first item.
      if (parent.Children == null)
        return 0;

      for (int i = 0; i < parent.Children.Count; i++)
      {
        if (ReferenceEquals(parent.Children[i], child))
          return i;
      }

      // Fallback: match by YAML node
      if (child.YamlNode != null)
      {
        for (int i = 0; i < parent.Children.Count; i++)
        {
          if (ReferenceEquals(
              parent.Children[i].YamlNode,
              child.YamlNode))
          {
            return i;
          }
        }
      }

      return 0;
    }
  }
}
