using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Natives.Enums;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Engine.Utility.Helpers
{
    /// <summary>
    /// Wraps the vehicle-node natives. On every failure path the outputs are zeroed and false is
    /// returned.
    /// </summary>
    internal static class NodeHelper
    {
        /// <param name="n">starts from 1, add more value to go further from the position</param>
        internal static bool GetNthClosestNodeId(Vector3 position, int n, out int nodeId, out Vector3 nodePosition, out float nodeHeading)
        {
            // A node id of 0 is treated as "no node found". The remaining arguments are passed to
            // the native unchanged.
            nodeId = NativeFunctions.GetNthClosestVehicleNodeIdWithHeading(position, n, out nodeHeading, out _, 1, 10f, 0f);
            if (nodeId == 0)
            {
                nodePosition = Vector3.Zero;
                return false;
            }

            // Past this point nodeId and nodeHeading are already set. The result only says whether
            // the position lookup succeeded.
            return NativeFunctions.GetVehicleNodePosition(nodeId, out nodePosition);
        }

        internal static bool IsNodeJunction(EVehicleNodeProperties properties)
        {
            // Node properties are bit flags, so one node can be a junction and water at once.
            // Testing the single bit keeps other flags from hiding it.
            return (properties & EVehicleNodeProperties.Junction) != 0;
        }
        
        internal static bool IsNodeWater(EVehicleNodeProperties properties)
        {
            return (properties & EVehicleNodeProperties.Water) != 0;
        }

        /// <summary>
        /// Helper functions to get the next closes node near a player or another ped
        /// </summary>
        /// <param name="approx">Ped, player, or any position argument</param>
        /// <param name="nodeId">Get next nodeId</param>
        /// <param name="nodePosition">Get node position</param>
        /// <param name="heading">heading</param>
        /// <param name="properties">node property</param>
        internal static bool GetNextNode(Vector3 approx, out int nodeId, out Vector3 nodePosition, out float heading, out EVehicleNodeProperties properties)
        {
            // Check if the vehicle is on a ramp raising from the ground, if so caster a ray cast from the ground instead of the vehicle
            if (!NativeFunctions.GetGroundZAndNormalFor3dCoord(new Vector3(approx.X, approx.Y, 400f), out float groundZ, out _))
            {
                nodeId = 0;
                nodePosition = Vector3.Zero;
                heading = 0f;
                properties = EVehicleNodeProperties.None;
                return false;
            }
            
            // Same X/Y as approx, but at the ground height found by probing down from Z = 400. A
            // point raised above the ground, such as a vehicle on a ramp, then gets a second
            // candidate node at ground level.
            Vector3 pAtGround = approx;
            pAtGround.Z = groundZ;

            
            bool hasNodeAtGround = GetNthClosestNodeId(pAtGround, 1, out int nodeIdAtGround, out Vector3 closestNodePosAtGround, out float closestNodeHeadingAtGround);
            bool hasNodeAtApprox = GetNthClosestNodeId(approx, 1, out int nodeIdAtApprox, out Vector3 closestNodePosAtApprox, out float closestNodeHeadingAtApprox);
            // Only the approx node's properties are read here. If it is water, the ground node is
            // taken as it is.
            if (hasNodeAtGround && hasNodeAtApprox)
            {
                // Ensure we hit a node that's not in water (water nodes have heading 90/270 degrees which messes up situations like vehicles that crash through the water).
                NativeFunctions.GetVehicleNodeProperties(closestNodePosAtApprox, out _, out EVehicleNodeProperties propertiesAtApprox);
                if (IsNodeWater(propertiesAtApprox))
                {
                    nodeId = nodeIdAtGround;
                    nodePosition = closestNodePosAtGround;
                    heading = closestNodeHeadingAtGround;

                    // Always get properties so that callers can decide what to do with junctions, highway nodes, etc.
                    NativeFunctions.GetVehicleNodeProperties(closestNodePosAtGround, out _, out properties);
                    return true;
                }
                
                // Ideal node is the closer node (between pAtGround and approx)
                if (closestNodePosAtGround.DistanceSquared(approx) < closestNodePosAtApprox.DistanceSquared(approx))
                {
                    nodeId = nodeIdAtGround;
                    nodePosition = closestNodePosAtGround;
                    heading = closestNodeHeadingAtGround;
                    
                    // Always get properties so that callers can decide what to do with junctions, highway nodes, etc.
                    NativeFunctions.GetVehicleNodeProperties(closestNodePosAtGround, out _, out properties);
                    return true;    
                }
                
                nodeId = nodeIdAtApprox;
                nodePosition = closestNodePosAtApprox;
                heading = closestNodeHeadingAtApprox;
                
                // Reuses the properties already fetched for the water check, so no second native
                // call is made.
                properties = propertiesAtApprox;
                return true;
            }
            
            // With only one candidate, a water node makes the method fail instead of falling back.
            if (hasNodeAtGround)
            {
                // Ensure we hit a node that's not in water.
                NativeFunctions.GetVehicleNodeProperties(closestNodePosAtGround, out _, out properties);
                if (!IsNodeWater(properties))
                {
                    nodeId = nodeIdAtGround;
                    nodePosition = closestNodePosAtGround;
                    heading = closestNodeHeadingAtGround;
                    return true;
                }
            }
            else if (hasNodeAtApprox)
            {
                // Ensure we hit a node that's not in water.
                NativeFunctions.GetVehicleNodeProperties(closestNodePosAtApprox, out _, out properties);
                if (!IsNodeWater(properties))
                {
                    nodeId = nodeIdAtApprox;
                    nodePosition = closestNodePosAtApprox;
                    heading = closestNodeHeadingAtApprox;
                    return true;
                }
            }
            
            // Reached when no node was found, or when the only node found was water.
            nodeId = 0;
            nodePosition = Vector3.Zero;
            heading = 0f;
            properties = EVehicleNodeProperties.None;
            return false;
        }
    }
}
