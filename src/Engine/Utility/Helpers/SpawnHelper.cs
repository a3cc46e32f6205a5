using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Engine.Utility.Helpers
{
    internal static class SpawnHelper
    {
        // SpawnHelper acts as a safeguard against situations when the model takes longer than usual to load or actually
        // spawn (any reason?), because of this, no exception would be thrown from a Rage.Ped constructor call until we
        // access a Ped member, our access is beyond the try/catch block boundaries, this helper should never return null
        
        private const float SpawnClearance = 12f; // Don't spawn cars on each other.
        /// <summary>
        /// Also caps the highway clearance probes and the attempts in the node search below.
        /// </summary>
        private const int MaxFailedSpawns = 10;
        
        internal static Ped SpawnPedSafe(Vector3 position, Model model, float heading = 0, bool makePersistent = true)
        {
            int failedSpawnsCounter = 0;
            Ped ped = new Ped(model, position, heading);
            // Worst case: 1 initial construction plus 10 retries, with 10 × 100 ms = 1000 ms
            // waited.
            while (!ped.Exists() && failedSpawnsCounter < MaxFailedSpawns)
            {
                GameFiber.Wait(100); // Some small delay from the first ped spawn just to be sure we don't spam the engine with Ped constructor calls
                ped = new Ped(model, position, heading);
                ++failedSpawnsCounter;
            }

            // Null is returned when every attempt failed, so callers have to handle it.
            if (!ped.Exists())
            {
                return null;
            }
            
            if (makePersistent)
            {
                ped.SetPersistent(true);
            }
            
            return ped;
        }
        
        internal static Ped ClonePedSafe(this Ped oldPed, bool makePersistent = true, bool includeHeadBlend = true)
        {
            int failedSpawnsCounter = 0;
            Ped ped = NativeFunctions.ClonePed(oldPed, includeHeadBlend);
            // Retrying also stops once oldPed no longer exists, since there is nothing left to
            // clone from.
            while (!ped.Exists() && oldPed.Exists() && failedSpawnsCounter < MaxFailedSpawns)
            {
                GameFiber.Wait(100); // Some small delay from the first ped spawn just to be sure we don't spam the engine with Ped constructor calls
                ped = NativeFunctions.ClonePed(oldPed, includeHeadBlend);
                ++failedSpawnsCounter;
            }

            if (!ped.Exists())
            {
                return null;
            }
            
            if (makePersistent)
            {
                ped.SetPersistent(true);
            }
            
            return ped;
        }

        internal static Vehicle SpawnVehicleSafe(Vector3 position, Model model, float heading = 0, bool makePersistent = true)
        {
            int failedSpawnsCounter = 0;
            Vehicle vehicle = new Vehicle(model, position, heading);
            while (!vehicle.Exists() && failedSpawnsCounter < MaxFailedSpawns)
            {
                GameFiber.Wait(100); // Some small delay from the first ped spawn just to be sure we don't spam the engine with Ped constructor calls
                vehicle = new Vehicle(model, position, heading);
                ++failedSpawnsCounter;
            }

            if (!vehicle.Exists())
            {
                return null;
            }
            
            // The flag is assigned either way, so passing false actively clears persistence.
            // Repair hands the vehicle back undamaged.
            vehicle.IsPersistent = makePersistent;
            vehicle.Repair();
            return vehicle;
        }
        
        internal static Object SpawnObjectSafe(Vector3 position, Model model, float heading = 0, bool makePersistent = true)
        {
            int failedSpawnsCounter = 0;
            Object obj = new Object(model, position, heading);
            while (!obj.Exists() && failedSpawnsCounter < MaxFailedSpawns)
            {
                GameFiber.Wait(100); // Some small delay from the first ped spawn just to be sure we don't spam the engine with Ped constructor calls
                obj = new Object(model, position, heading);
                ++failedSpawnsCounter;
            }

            if (!obj.Exists())
            {
                return null;
            }
            
            // As with vehicles, false here clears persistence rather than leaving it untouched.
            obj.IsPersistent = makePersistent;
            return obj;
        }
        
        /// <summary>
        /// Helper function to get a safe (hopefully as much as possible) vehicle spawn point
        /// </summary>
        /// <param name="referencePos">Reference position</param>
        /// <param name="vehModel">Spawned vehicle model</param>
        /// <param name="location">outputted parameter</param>
        /// <param name="distance">distance from the reference position to the vehicle spawn point</param>
        /// <param name="nodeType">nodeType 0 = paved roads and trails, 1 = roads only?</param>
        internal static bool GetVehicleSpawnPointSafe(Vector3 referencePos, Model vehModel, out Location location, float distance, int nodeType = 0)
        {
            // Location stays null on every false return.
            location = null;	
            
            // Check if we are on the highway.
            if (NativeFunctions.GetIsPlayerDrivingOnHighway(Game.LocalPlayer) && NativeFunctions.GetClosestVehicleNodeWithHeading(referencePos, out _, out float nodeHeading, nodeType))
            {
                // If we are on the highway calculate the direction to the closest node and place the vehicle behind the player NOT at the next node.
                float currentDistance = distance;
                            
                // The search below runs along the negated node direction, so the spawn lands
                // behind referencePos along the road.
                Vector3 vectorHeading = MathHelper.ConvertHeadingToDirection(nodeHeading);
                Vector3 spawnPos = Vector3.Zero;

                for (int i = 0; i < MaxFailedSpawns; i++)
                {
                    if (!NativeFunctions.FindSpawnPointInDirection(referencePos, -vectorHeading, currentDistance, out Vector3 tempSpawnPos))
                    {     
                        break; 
                    }
                    // The clearance box uses the model's dimensions, turned to the road heading.
                    if (WorldHelper.EnsureClearanceAtPosition(vehModel.Dimensions, vectorHeading.ToQuaternion(), tempSpawnPos))
                    {
                        spawnPos = tempSpawnPos;
                        break;
                    }
                    
                    // Each blocked spot pushes the next probe 12 m further out. With distance 50
                    // the probes are at 50, 62, 74, … and at most 50 + 9 × 12 = 158 m.
                    currentDistance += SpawnClearance;
                }

                // Vector3.Zero marks "nothing found". A failed highway search falls through to the
                // general search.
                if (spawnPos != Vector3.Zero)
                {
                    location = new Location(spawnPos, nodeHeading);                    
                    return true;
                }
            }
             
            // Failed attempts have no effect on the loop condition. The loop ends with false only
            // when the player goes off duty. Once 10 attempts have failed, it always returns true.
            for (int failedAttempts = 0; EntryPoint.IsOnDuty;)
            {
                // Yields once per pass so the game keeps running while the search loops.
                GameFiber.Yield();
                Vector3 position = referencePos.Around2D(distance);
                
                bool hasNode = NativeFunctions.GetClosestVehicleNodeWithHeading(position, out Vector3 nodePosition, out float nodeHeadingInternal, nodeType);

                // A node is accepted only if a 6 m sphere around it is not visible, so the vehicle
                // does not pop in on screen.
                if (hasNode && !NativeFunctions.IsSphereVisible(nodePosition, 6f))
                {
                    location = new Location(nodePosition, MathHelper.NormalizeHeading(nodeHeadingInternal));
                    return true;
                }
                
                if (++failedAttempts >= MaxFailedSpawns)
                {
                    Logger.LogDebug($"SpawnHelper: Exceeded attempts on finding safe vehicle spawn point (Reference: {referencePos}; FoundNode: {hasNode}).");
                    // After 10 tries the last node found is used even though it is visible, rather
                    // than failing.
                    if (hasNode)
                    {
                        location = new Location(nodePosition, MathHelper.NormalizeHeading(nodeHeadingInternal));
                        return true;
                    }
                    
                    Vector3 nextPosition = World.GetNextPositionOnStreet(position);     // If no node, use the next best position based on the roads
                    // This heading points at the main player, not at referencePos.
                    float heading = MathHelper.ConvertDirectionToHeading(Helper.MainPlayer.Position - nextPosition);   // Heading from the position towards the player
                    location = new Location(nextPosition, heading);
                    return true;
                }
            }
            
            return false;
        }

        internal static bool GetVehicleSpawnPointSafeFaceDirection(out Location location, Vector3 directionToFace, float minDistance = 50, float maxDistance = 150)
        {
            location = null;
            // There is no attempt cap here. The loop ends only when a hidden node is found or the
            // player goes off duty.
            while (EntryPoint.IsOnDuty)
            {
                GameFiber.Yield();
                // Candidates are taken around the main player, between minDistance and
                // maxDistance.
                Vector3 posAround = Helper.MainPlayer.Position.Around2D(minDistance, maxDistance);
                
                if (!NativeFunctions.GetNextClosestVehicleNodeFavorDirection(posAround, directionToFace, 1, out Vector3 nodePosition, out float nodeHeading, 1) || 
                    NativeFunctions.IsSphereVisible(nodePosition, 6f))
                {
                    continue;
                }
                
                location = new Location(nodePosition, MathHelper.NormalizeHeading(nodeHeading));
                return true;
            }
            
            return false;
        }
    }
}
