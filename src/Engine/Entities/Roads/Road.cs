using System.Collections.Generic;
using System.Linq;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Natives.Enums;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using Rage;

namespace PolicingRedefined.Engine.Entities.Roads
{
    /// <summary>
    /// Class holding information about a road, including road sides.
    /// </summary>
    internal sealed class Road
    {
        /// <summary>
        /// Main road node. All calculations are based on this road node.
        /// </summary>
        internal RoadNode MainNode { get; private set; }

        /// <summary>
        /// Used for initially locating the closest road node.
        /// </summary>
        private readonly Vector3 _position;
        /// <summary>
        /// Read only in Analyze, to choose which way nodes are collected.
        /// </summary>
        private readonly Vector3 _directionOfTravel;

        /// <summary>
        /// Whether the analysis of the road is valid.
        /// </summary>
        private bool _isValid;

        /// <summary>
        /// Used to check for already visited road nodes, making sure we don't end up in a road node loop.
        /// </summary>
        private readonly HashSet<int> _usedNodes = new HashSet<int>();

        /// <summary>
        /// Road analysis with data.
        /// </summary>
        /// <param name="position">Initial position used to find the closest road node.</param>
        /// <param name="directionOfTravel">Direction in which the vehicle is traveling.</param>
        internal Road(Vector3 position, Vector3 directionOfTravel)
        {
            _position = position;
            _directionOfTravel = directionOfTravel;
        }

        /// <summary>
        /// All road nodes in chronological order. Empty if road has not been analyzed.
        /// </summary>
        internal readonly List<RoadNode> Nodes = new List<RoadNode>();

        /// <summary>
        /// Right side of the road in the direction of <see cref="Nodes"/>.
        /// </summary>
        internal readonly List<RoadSide> RoadSides1 = new List<RoadSide>();

        /// <summary>
        /// Left side of the road in the direction of <see cref="Nodes"/>.
        /// </summary>
        internal readonly List<RoadSide> RoadSides2 = new List<RoadSide>();

        /// <summary>
        /// Analyzes specified road using count amount of road nodes and all direct neighbors using scan interval.
        /// </summary>
        /// <param name="nodes">Minimum amount of nodes to analyze.</param>
        /// <param name="analyzeRoadSides">Whether the road sides are analyzed as well.</param>
        internal bool Analyze(uint nodes = 6, bool analyzeRoadSides = true)
        {
            // Analyze can run repeatedly. Clearing first keeps earlier results from mixing in.
            Reset();

            // Get initial road node
            _isValid =
                NodeHelper.GetNthClosestNodeId(_position, 1, out var nodeId, out var nodePosition, out var nodeHeading);
            // On failure MainNode stays default and every list stays empty.
            if (!_isValid) return false;
            _usedNodes.Add(nodeId);

            var isJunction = NativeFunctions.GetVehicleNodeProperties(nodePosition, out _, out var properties) &&
                             NodeHelper.IsNodeJunction(properties);
            MainNode = new RoadNode(nodePosition, nodeHeading, isJunction);

            // For unit vectors, a dot product above 0.5 means an angle under 60°. Perpendicular or
            // opposite travel searches backwards.
            var isDirectionSameAsNode = Vector3.Dot(MainNode.Direction, _directionOfTravel) > 0.5f;

            // Nodes are collected ahead in the travel direction, but the list always runs along
            // MainNode.Direction. Backward finds are placed before MainNode.
            if (isDirectionSameAsNode)
            {
                // all nodes
                Nodes.Add(MainNode);
                AnalyzeNodesInDirection(nodes, +1);
            }
            else
            {
                AnalyzeNodesInDirection(nodes, -1);
                Nodes.Add(MainNode);
            }

            if (analyzeRoadSides) AnalyzeRoadSides();

            return true;
        }

        private void Reset()
        {
            _isValid = false;
            MainNode = default;
            Nodes.Clear();
            _usedNodes.Clear();
            RoadSides1.Clear();
            RoadSides2.Clear();
        }

        /// <summary>
        /// Analyzes amount of road nodes in a direction. Amount is approximate since we move in fixed steps. Adds them to Nodes list.
        /// </summary>
        /// <param name="amountNodes">Amount of nodes to analyze.</param>
        /// <param name="directionSign">Direction in which we're traveling. Must be either -1 or 1.</param>
        private void AnalyzeNodesInDirection(uint amountNodes, int directionSign)
        {
            // --- Get main node as start position ---
            var position = MainNode.Position;

            // Path falls back on the main node direction. This is not guaranteed to be valid (ex. junctions).
            var pathDirection = MainNode.Direction * directionSign;

            var newNodes = new List<RoadNode>();

            // amountNodes is an upper bound. The loop stops when no next node is found, and
            // revisited nodes are skipped.
            for (uint i = 0; i < amountNodes; i++)
            {
                // Steps 15 units along the path from the last found node to look up the next one.
                var projectedPosition = position + pathDirection * 15f;

                if (!NodeHelper.GetNextNode(projectedPosition, out var nodeId, out var nodePosition,
                        out var nodeHeading,
                        out var nodeProperties)) break;

                // Add returns false for an id already seen. The position still advances, but no
                // duplicate node is stored.
                var isUnique = _usedNodes.Add(nodeId);
                var isJunction = NodeHelper.IsNodeJunction(nodeProperties);

                // Junction nodes keep the previous path direction; their heading is not used.
                if (!isJunction)
                {
                    // Get path direction based on node heading. If node direction is uncertain, use current path direction.
                    var nextNodeDirection = MathHelper.ConvertHeadingToDirection(nodeHeading);
                    // A node heading can point either way along the road, and flipping it keeps
                    // the path from turning back. With path (1,0,0) and heading direction
                    // (-1,0,0), the dot is -1 and (1,0,0) is kept.
                    pathDirection = Vector3.Dot(pathDirection, nextNodeDirection) < 0
                        ? -nextNodeDirection
                        : nextNodeDirection;
                }

                position = nodePosition;

                if (isUnique) newNodes.Add(new RoadNode(position, pathDirection, isJunction));
            }

            switch (newNodes.Count)
            {
                case 0:
                    return;
                case 1:
                    Nodes.Add(newNodes[0]);
                    break;
                default:
                    // Backward nodes were found moving away from MainNode. Reversing them keeps
                    // Nodes ordered along MainNode.Direction.
                    if (directionSign == -1) newNodes.Reverse();
                    Nodes.AddRange(newNodes);
                    break;
            }
        }

        /// <summary>
        /// Analyzes all side of the road by relying on road nodes. Whether left or right depends on the direction the player is traveling. Adds them to RoadSides1 and RoadSides2 lists.
        /// </summary>
        private void AnalyzeRoadSides()
        {
            if (Nodes.Count == 0) return;

            foreach (var node in Nodes)
            {
                var position = node.Position;

                var direction = node.Direction;
                var flippedDirection = -direction;

                var flippedHeading = MathHelper.ConvertDirectionToHeading(flippedDirection);

                // The node heading and its opposite give one boundary point on each side of the
                // road.
                var hasBoundary = NativeFunctions.GetRoadBoundaryUsingHeading(position,
                    node.Heading,
                    out var pointOnRoadSide);
                var hasFlippedBoundary = NativeFunctions.GetRoadBoundaryUsingHeading(position,
                    flippedHeading,
                    out var pointOnRoadSide2);

                // Needed for very abnormal roads like highways... just extend the line
                if (hasBoundary && hasFlippedBoundary &&
                    pointOnRoadSide.DistanceSquared(pointOnRoadSide2) < 1.5f)
                {
                    // Mirrors through the node: node (0,0,0) and side (4,0,0) give (-4,0,0).
                    pointOnRoadSide2 = position + (position - pointOnRoadSide);
                }
                else if (hasBoundary && !hasFlippedBoundary)
                {
                    // Mirror only the known side (point, not direction)
                    pointOnRoadSide2 = position + (position - pointOnRoadSide);
                }
                else if (hasFlippedBoundary && !hasBoundary)
                {
                    pointOnRoadSide = position + (position - pointOnRoadSide2);
                }

                // The first entry takes its direction from the node. Later entries point back
                // toward the previous side point.
                if (RoadSides1.Count == 0)
                {
                    var side1Info = new RoadSide(pointOnRoadSide, direction, node.Position, node.IsJunction);
                    RoadSides1.Add(side1Info);

                    var side2Info = new RoadSide(pointOnRoadSide2, flippedDirection, node.Position, node.IsJunction);
                    RoadSides2.Add(side2Info);
                }
                else
                {
                    var lastRoadSide1 = RoadSides1[RoadSides1.Count - 1];
                    var lastRoadSide2 = RoadSides2[RoadSides2.Count - 1];

                    // A negative dot means this node's first boundary point lies opposite the
                    // previous RoadSides1 point. The two points are then swapped, so each list
                    // stays on one physical side.
                    var dotProduct = Vector3.Dot((lastRoadSide1.Position - lastRoadSide1.Node).ToNormalized(),
                        (pointOnRoadSide - position).ToNormalized());
                    var isSameSide = dotProduct >= 0;

                    if (isSameSide)
                    {
                        var side1Direction = (lastRoadSide1.Position - pointOnRoadSide).ToNormalized();
                        RoadSides1.Add(new RoadSide(pointOnRoadSide, side1Direction, node.Position, node.IsJunction));

                        var side2Direction = (lastRoadSide2.Position - pointOnRoadSide2).ToNormalized();
                        RoadSides2.Add(new RoadSide(pointOnRoadSide2, side2Direction, node.Position, node.IsJunction));
                    }
                    else
                    {
                        var side1Direction = (lastRoadSide1.Position - pointOnRoadSide2).ToNormalized();
                        RoadSides1.Add(new RoadSide(pointOnRoadSide2, side1Direction, node.Position, node.IsJunction));

                        var side12Direction = (lastRoadSide2.Position - pointOnRoadSide).ToNormalized();
                        RoadSides2.Add(new RoadSide(pointOnRoadSide, side12Direction, node.Position, node.IsJunction));
                    }
                }
            }
        }
    }
}
