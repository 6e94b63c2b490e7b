using System;

namespace SELDANOR.WhaleRider.Types.Definitions;

/// <summary>
/// A route keeps its start node; Reset returns it there, not to the tree root.
/// </summary>
public class RouteState
{
    public CriteriaNode Root { get; }
    public CriteriaNodeState Current { get; private set; }
    public bool IsTerminal => Current.Node.IsTerminal;


    /// <summary>
    /// The start node becomes fixed for the lifetime of the route.
    /// </summary>
    public RouteState(CriteriaNode root, DateTime now)
    {
        Root = root;
        Current = new CriteriaNodeState(root, now);
    }
    /// <summary>
    /// Each move creates a new node state stamped with now, which restarts any timing for that
    /// node.
    /// </summary>
    public void Advance(CriteriaNode next, DateTime now)
    {
        Current = new CriteriaNodeState(next, now);
    }

    public void Reset(DateTime now)
    {
        Current = new CriteriaNodeState(Root, now);
    }
}
