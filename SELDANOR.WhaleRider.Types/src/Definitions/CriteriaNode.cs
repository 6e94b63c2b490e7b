/*
 * Defines one node of a criteria decision tree: its IF expression, optional FOR hold and TIMEOUT
 * durations, the child nodes reached next, an optional effect and the indicators to freeze. Nodes
 * are found by Id through FindNode, which CriteriaNodeState uses to reattach its stored NodeId to
 * a live tree.
 */
using HotChocolate;
using Newtonsoft.Json;
using SELDANOR.Framework.Common.Types;
using SELDANOR.WhaleRider.Types.Schema;
using System;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public class CriteriaNode
    {
        /// <summary>
        /// Id is set to a new Guid on first read and is skipped by Newtonsoft JSON, so it stays the
        /// same only for one instance or when set explicitly; any lookup by a stored id depends on
        /// that.
        /// </summary>
        private string _id;
        [JsonIgnore]
        public string Id { get => _id ??= Guid.NewGuid().ToString(); set => _id = value; }

        [SchemaField("IF", SchemaStructureKind.SCALAR, true, true, false, 1)]
        public string ComplyExpression { get; set; } = string.Empty;

        [SchemaField("FOR", SchemaStructureKind.SCALAR, false, false, false, 2)]
        [GraphQLType<DotNetTimeSpanType>]
        public TimeSpan? MinTimeToComply { get; set; }
        
        [SchemaField("TIMEOUT", SchemaStructureKind.SCALAR, false, false, false, 3)]
        [GraphQLType<DotNetTimeSpanType>]
        public TimeSpan? Timeout { get; set; }

        [SchemaField("NEXT", SchemaStructureKind.SEQUENCE, false, false, false, 4)]
        public CriteriaNode[] Children { get; set; } = Array.Empty<CriteriaNode>();

        [SchemaField("EFFECT", SchemaStructureKind.SCALAR, false, false, false, 5)]
        public CriteriaEffect? Effect { get; set; }

        [SchemaField("FREEZE_INDICATORS", SchemaStructureKind.SEQUENCE, false, false, true, 6)]
        public string[] FreezeIndicators { get; set; } = Array.Empty<string>();

        [JsonIgnore]
        public bool IsTerminal => Children == null || Children.Length == 0;

        /// <summary>
        /// Searches depth first, this node before its children in array order, and returns the
        /// first match; a null or empty id, or no match anywhere below, gives null.
        /// </summary>
        public CriteriaNode FindNode(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;

            if (Id == id) return this;

            if (Children == null || Children.Length == 0) return null; // leaf

            foreach (CriteriaNode child in Children)
            {
                CriteriaNode match = child.FindNode(id);
                if (match != null) return match;
            }

            return null; // not found in this subtree
        }
    }
}
