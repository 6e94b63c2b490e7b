/*
 * Tracks one path through a criteria tree: the node it started at, kept by reference and by id,
 * and the state of the node it is on now.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class RouteState
{
    /// <summary>
    /// Root is left out of BSON through BsonIgnore. RestoreRoot fills it from RootId only when it
    /// is null, and throws if that id is not in the tree.
    /// </summary>
    [BsonIgnore]
    public CriteriaNode Root { get; private set; }
    public string RootId { get; private set; }
    public CriteriaNodeState Current { get; private set; }
    public bool IsTerminal => Current.Node.IsTerminal;


    public RouteState(CriteriaNode root, DateTime now)
    {
        Root = root;
        RootId = root.Id;
        Current = new CriteriaNodeState(root, now);
    }
    public void Advance(CriteriaNode next, DateTime now)
    {
        Current = new CriteriaNodeState(next, now);
    }

    /// <summary>
    /// Reattaches the start node after loading from storage, as CriteriaNodeState.RestoreNode does.
    /// </summary>
    public void RestoreRoot(CriteriaNode root)
    {
        Root ??= root.FindNode(RootId)
            ?? throw new InvalidOperationException($"Node '{RootId}' not found in criteria tree");
    }

    /// <summary>
    /// Goes back to the route's own start node, which for a forked route is its branch child rather
    /// than the tree root.
    /// </summary>
    public void Reset(DateTime now)
    {
        Current = new CriteriaNodeState(Root, now);
    }
}
