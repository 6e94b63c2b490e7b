/*
 * Walks a criteria tree with a list of routes, each sitting on one node, and moves them on each
 * call to Step. Step makes repeated passes. First a complying route on an ABORT node collapses its
 * parent's subtree into one route. Otherwise the first complying non-terminal route moves to its
 * first child and forks a route for each other child. Timeouts reset a route to its start node,
 * and the passes stop once a pass moves nothing. RestoreCurrentNodes relinks loaded routes to a
 * tree.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using SELDANOR.Framework.RuleEngine.Interface;
using SELDANOR.WhaleRider.Types.Definitions.TradePlan.Configs;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class CriteriaTreeMachine
{
    /// <summary>
    /// Order matters: each pass walks the routes front to back and acts on the first one that
    /// collapses or advances, and forked routes are appended at the end.
    /// </summary>
    public List<RouteState> Routes { get; set; } = new List<RouteState>();

    /// <summary>
    /// Re-points each route's start node and current node state at the matching nodes of a freshly
    /// loaded tree. A null root leaves the routes unchanged.
    /// </summary>
    public void RestoreCurrentNodes(CriteriaNode root)
    {
        if (root == null)
        {
            return;
        }

        foreach (var route in Routes)
        {
            route.RestoreRoot(root);
            route.Current.RestoreNode(root);
        }
    }

    /// <summary>
    /// Returns true when a route on a terminal node complied during this call; such a route stays
    /// on that node. onReset fires on each timeout and, right after onComply, on each complying
    /// ABORT node. A null signals dictionary is treated as empty.
    /// </summary>
    public bool Step(
        IComplianceChecker complianceChecker,
        CriteriaNode root,
        IDictionary<string, (bool value, SignalConfig def)> signals,
        bool isEmptyComply,
        DateTime now,
        Action<CriteriaNode> onComply,
        Action<CriteriaNode> onReset)
    {
        bool IsActiveRoute(RouteState route)
        {
            return Routes.Any(activeRoute => activeRoute == route);
        }

        if (root == null)
        {
            return false;
        }

        // When no route exists, as on the first call, one route is seeded at the tree root.
        if (Routes.Count == 0)
        {
            Routes.Add(new RouteState(root, now));
        }

        if (signals == null)
        {
            signals = new Dictionary<string, (bool value, SignalConfig def)>();
        }

        // The map is rebuilt on every call, so a tree with a repeated id or a node with two
        // parents throws here before any route moves.
        var parentByNodeId = BuildParentMap(root);
        var terminalReached = false;
        // Each (route, node id) pair is evaluated at most once per call, so a route can descend
        // several levels in one call but never rechecks a node. Routes that were reset, collapsed
        // or found terminal go into processedRoutes and are skipped for the rest of the call.
        var evaluatedRouteNodes = new HashSet<RouteEvaluationKey>();
        var processedRoutes = new HashSet<RouteState>(RouteReferenceComparer.Instance);

        while (true)
        {
            var branchProcessedThisPass = false;
            var passMadeProgress = false;
            var mutationsCompletedThisPass = false;

            // The abort pass looks only at routes on ABORT nodes and runs first, so an abort is
            // handled before any sibling route advances in the same pass.
            var abortPassRoutes = Routes
                .ToArray();

            foreach (var route in abortPassRoutes)
            {
                if (!IsActiveRoute(route))
                {
                    continue;
                }

                if (processedRoutes.Contains(route))
                {
                    continue;
                }

                var nodeState = route.Current;
                var node = nodeState.Node;

                if (node.Effect != CriteriaEffect.ABORT)
                {
                    continue;
                }

                var routeNodeKey = new RouteEvaluationKey(route, node.Id);
                if (!evaluatedRouteNodes.Add(routeNodeKey))
                {
                    continue;
                }

                if (nodeState.EvaluateTimeout(now))
                { // timeout
                    onReset?.Invoke(node);

                    route.Reset(now);
                    processedRoutes.Add(route);
                    continue;
                }

                var isRootNode = root.Id == node.Id;
                if (!nodeState.EvaluateComply(complianceChecker, signals, isEmptyComply, now, isRootNode))
                {
                    continue;
                }

                onComply?.Invoke(node);

                onReset?.Invoke(node);
                // No parent means the ABORT node is the tree root, so the route only resets. Both
                // outcomes break, so the next pass takes a fresh snapshot of the changed list.
                if (!parentByNodeId.TryGetValue(node.Id, out var parent))
                {
                    route.Reset(now);
                    processedRoutes.Add(route);
                    branchProcessedThisPass = true;
                    passMadeProgress = true;
                    break;
                }

                // Every route at or under the parent is replaced by a single route starting at the
                // parent, which cancels the sibling branches.
                var collapsed = CollapseToParent(parent, parentByNodeId, now);
                // The collapsed route is a new object marked processed, so the parent is not
                // evaluated again in this call; its start node is the parent, so later resets
                // return there.
                processedRoutes.Add(collapsed);
                branchProcessedThisPass = true;
                passMadeProgress = true;
                break;
            }

            // The advance pass runs only if the abort pass changed nothing.
            if (!branchProcessedThisPass)
            {
                var advancePassRoutes = Routes
                .ToArray();

                bool cycleAgain = false;
                foreach (var route in advancePassRoutes)
                {
                    if (!IsActiveRoute(route))
                    {
                        continue;
                    }

                    if (processedRoutes.Contains(route))
                    {
                        continue;
                    }

                    var nodeState = route.Current;
                    var node = nodeState.Node;

                    if (node.Effect == CriteriaEffect.ABORT)
                    {
                        continue;
                    }

                    var routeNodeKey = new RouteEvaluationKey(route, node.Id);
                    if (!evaluatedRouteNodes.Add(routeNodeKey))
                    {
                        continue;
                    }

                    // A timeout resets the route to its start node but does not end the pass, so
                    // later routes in the snapshot are still tried.
                    if (nodeState.EvaluateTimeout(now))
                    { // timeout
                        onReset?.Invoke(node);
                        route.Reset(now);
                        processedRoutes.Add(route);
                        continue;
                    }

                    var isRootNode = root.Id == node.Id;
                    if (!nodeState.EvaluateComply(complianceChecker, signals, isEmptyComply, now, isRootNode))
                    {
                        continue;
                    }

                    onComply?.Invoke(node);

                    // A complying terminal node sets the result without stopping the pass; the
                    // route stays where it is and is done for this call.
                    if (route.IsTerminal)
                    {
                        terminalReached = true;
                        processedRoutes.Add(route);
                        continue;
                    }

                    var children = node.Children;
                    if (children == null || children.Length == 0)
                    {
                        throw new InvalidOperationException($"Criteria node '{node.Id}' is non-terminal but has no children.");
                    }

                    // Example: a route on R with children A, B, C moves to A, and new routes start
                    // at B and C. Those routes reset to B or C, not R, and are evaluated in later
                    // passes of the same call.
                    route.Advance(children[0], now);

                    for (var i = 1; i < children.Length; i++)
                    {
                        Routes.Add(new RouteState(children[i], now));
                    }

                    mutationsCompletedThisPass = true;
                    passMadeProgress = true;
                    cycleAgain = true;
                    // The loop stops after one advance so the next pass takes a new snapshot and
                    // checks ABORT nodes first.
                    break;
                    
                }

                if(cycleAgain)
                {
                    continue;
                }
                // Reached when nothing advanced; timeouts and terminal hits alone do not start
                // another pass, so the loop ends.
                if (!mutationsCompletedThisPass && !passMadeProgress)
                {
                    break;
                }
            }
        }

        return terminalReached;
    }

    /// <summary>
    /// Removes every route at or under the parent and inserts one route at the parent, in the slot of
    /// the earliest removed route, so the order of the other routes is kept. Throws when no route lies
    /// at or under the parent.
    /// </summary>
    private RouteState CollapseToParent(CriteriaNode parent, IReadOnlyDictionary<string, CriteriaNode> parentByNodeId, DateTime now)
    {
        if (parent == null)
        {
            throw new ArgumentNullException(nameof(parent));
        }

        var affectedRoutes = Routes
            .Where(route => route.Current.Node.Id == parent.Id || IsDescendantOf(route.Current.Node.Id, parent.Id, parentByNodeId))
            .ToArray();

        if (affectedRoutes.Length == 0)
        {
            throw new InvalidOperationException($"Cannot abort criteria branch for parent '{parent.Id}' because no active descendant routes were found.");
        }

        // The index is taken before removal. Since it is the smallest affected index, nothing
        // before it is removed and the slot stays valid. Example: [X, A1, Y, A2] with A1 and A2
        // affected gives index 1, then [X, Y], then [X, P, Y].
        var insertIndex = Routes
            .Select((route, index) => new { route, index })
            .Where(x => affectedRoutes.Any(affected => affected == x.route))
            .Min(x => x.index);

        foreach (var affected in affectedRoutes)
        {
            Routes.Remove(affected);
        }

        var collapsedRoute = new RouteState(parent, now);
        Routes.Insert(insertIndex, collapsedRoute);
        return collapsedRoute;
    }

    /// <summary>
    /// Walks up the parent map from nodeId and returns true if it meets ancestorId. A node is not
    /// its own descendant, and null or empty ids give false. The walk ends because BuildParentMap
    /// rejects repeated ids.
    /// </summary>
    private static bool IsDescendantOf(string nodeId, string ancestorId, IReadOnlyDictionary<string, CriteriaNode> parentByNodeId)
    {
        if (string.IsNullOrEmpty(nodeId) || string.IsNullOrEmpty(ancestorId))
        {
            return false;
        }

        var currentId = nodeId;
        while (parentByNodeId.TryGetValue(currentId, out var parent))
        {
            if (parent.Id == ancestorId)
            {
                return true;
            }

            currentId = parent.Id;
        }

        return false;
    }

    /// <summary>
    /// Does an iterative depth-first walk that maps each child id to its parent node; the root gets
    /// no entry, which is how Step spots an abort at the root. Null children are skipped, and a
    /// repeated id or a child reached from two parents throws.
    /// </summary>
    private static Dictionary<string, CriteriaNode> BuildParentMap(CriteriaNode root)
    {
        var parentByNodeId = new Dictionary<string, CriteriaNode>();
        var visitedNodeIds = new HashSet<string>();
        var pending = new Stack<CriteriaNode>();
        pending.Push(root);

        while (pending.Count > 0)
        {
            var current = pending.Pop();
            if (current == null)
            {
                continue;
            }

            if (!visitedNodeIds.Add(current.Id))
            {
                throw new InvalidOperationException($"Duplicate criteria node id '{current.Id}' was found in the criteria tree.");
            }

            var children = current.Children;
            if (children == null || children.Length == 0)
            {
                continue;
            }

            foreach (var child in children)
            {
                if (child == null)
                {
                    continue;
                }

                if (parentByNodeId.ContainsKey(child.Id))
                {
                    throw new InvalidOperationException($"Criteria node '{child.Id}' has more than one parent.");
                }

                parentByNodeId.Add(child.Id, current);
                pending.Push(child);
            }
        }

        return parentByNodeId;
    }

    /// <summary>
    /// Pairs a route's identity with a node id. The route compares by reference and hashes with
    /// RuntimeHelpers.GetHashCode, bypassing any override on RouteState; ids compare ordinally.
    /// </summary>
    private readonly struct RouteEvaluationKey : IEquatable<RouteEvaluationKey>
    {
        public RouteEvaluationKey(RouteState route, string nodeId)
        {
            Route = route;
            NodeId = nodeId;
        }

        private RouteState Route { get; }
        private string NodeId { get; }

        public bool Equals(RouteEvaluationKey other) => ReferenceEquals(Route, other.Route) && string.Equals(NodeId, other.NodeId, StringComparison.Ordinal);

        public override bool Equals(object? obj) => obj is RouteEvaluationKey other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(RuntimeHelpers.GetHashCode(Route), NodeId);
    }

    /// <summary>
    /// Applies the same reference-identity rule to the processedRoutes set.
    /// </summary>
    private sealed class RouteReferenceComparer : IEqualityComparer<RouteState>
    {
        public static readonly RouteReferenceComparer Instance = new RouteReferenceComparer();

        private RouteReferenceComparer()
        {
        }

        public bool Equals(RouteState? x, RouteState? y) => ReferenceEquals(x, y);

        public int GetHashCode(RouteState obj) => RuntimeHelpers.GetHashCode(obj);
    }
}
