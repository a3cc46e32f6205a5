/*
 * Wraps the LSPDFR pursuit API to start a pursuit or add suspects to the running one, to read back
 * a pursuit's suspects and their vehicles, and to pick a spike strip spot ahead of a fleeing
 * vehicle. Both start paths can end a live pullover first. Each suspect they add then gets
 * randomized pursuit behaviour, unless the suspect is in the shared exclusion set that other code
 * fills. Several checks read the single active pursuit rather than the handle passed in. The spike
 * search yields the game fiber between attempts, so it has to run inside one.
 */
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Helpers;
using Rage;
using System;
using System.Collections.Generic;
using System.Linq;
using static LSPD_First_Response.Mod.API.Functions;

namespace PolicingRedefined.Engine.Utility.Helpers
{
    internal static class PursuitHelper
    {
        /// <summary>
        /// Shared, mutable set of peds whose pursuit attributes are left untouched; a ped has to be
        /// added before StartPursuit or StartOrAddToPursuit runs to be spared.
        /// </summary>
        internal static readonly HashSet<Ped> ExcludedPedsFromCustomAttributes = [];

        internal static bool IsPursuitActive => GetActivePursuit() != null;

        internal static bool GetPursuitSuspects(LHandle handle, out Ped[] suspects)
        {
            suspects = null;

            suspects = GetPursuitPeds(handle);
            // Returns true only when the pursuit has at least one ped; suspects holds the array
            // either way.
            return suspects.Length != 0;
        }

        internal static bool GetPursuitVehicles(LHandle handle, out List<Vehicle> suspectVehicles)
        {
            suspectVehicles = [];

            // Bails out when no pursuit at all is running, even though the peds are then read from
            // the given handle.
            if (!IsPursuitActive) return false;

            Ped[] suspects = GetPursuitPeds(handle);
            if (suspects.Length == 0) return false;

            foreach(Ped suspect in suspects)
            {
                // Collects each suspect's LastVehicle once, so a shared car is listed a single
                // time: three suspects, two in one car and one on foot, give one entry and true.
                if(suspect.IsInAnyVehicle(true) && !suspectVehicles.Contains(suspect.LastVehicle))
                {
                    suspectVehicles.Add(suspect.LastVehicle);
                }
            }

            return suspectVehicles.Count > 0;
        }

        internal static LHandle StartPursuit(bool areSuspectsPulledOver, bool randomizePursuitAttributes = true, params Ped[] suspects)
        {
            // The current pullover is ended before the pursuit is created, so stopped suspects are
            // released before they are added.
            if (areSuspectsPulledOver)
                ForceEndCurrentPullover();

            // The pursuit is created and made active for the player before any ped joins; with no
            // suspects it is still created and returned empty.
            LHandle pursuit = CreatePursuit();
            SetPursuitIsActiveForPlayer(pursuit, true);

            foreach (Ped suspect in suspects)
            {
                if (randomizePursuitAttributes)
                    RandomizePursuitAttributes(suspect);
                AddPedToPursuit(pursuit, suspect);
            }

            return pursuit;
        }

        internal static LHandle StartOrAddToPursuit(bool areSuspectsPulledOver, bool randomizePursuitAttributes = true, params Ped[] suspects)
        {
            // With no pursuit running this hands off entirely to StartPursuit, so the
            // cops-can-join flag below is set only when adding to an existing pursuit.
            if (!IsPursuitActive) return StartPursuit(areSuspectsPulledOver, randomizePursuitAttributes, suspects);

            // Stop any current pullovers
            if (areSuspectsPulledOver)
                ForceEndCurrentPullover();

            LHandle pursuit = GetActivePursuit();

            foreach (Ped suspect in suspects)
            {
                // Peds already in a pursuit are skipped, so they get no new attributes and are not
                // added twice.
                if (!IsPedInPursuit(suspect))
                {
                    if (randomizePursuitAttributes)
                        RandomizePursuitAttributes(suspect);
                    AddPedToPursuit(pursuit, suspect);
                }
            }

            SetPursuitCopsCanJoin(pursuit, true);
            return pursuit;
        }

        /// <summary>
        /// Rolls a fresh behaviour profile for one ped from fixed ranges. Speeds are drawn in mph
        /// and converted to m/s. Both handling values land between 0.1 and 2.0 at one decimal:
        /// NextDouble 0.3 gives 0.3 * 1.9 + 0.1 = 0.67, which rounds to 0.7.
        /// </summary>
        private static void RandomizePursuitAttributes(Ped ped)
        {
            if (IsPedExcludedFromCustomAttributes(ped)) return;

            PedPursuitAttributes ppa = GetPedPursuitAttributes(ped);
            ppa.MaxDrivingSpeed = MathHelper.ConvertMilesPerHourToMetersPerSecond(Helper.Rndm.Next(61, 100));
            ppa.MinDrivingSpeed = MathHelper.ConvertMilesPerHourToMetersPerSecond(Helper.Rndm.Next(30, 60));
            ppa.HandlingAbility = (float)Math.Round((Helper.Rndm.NextDouble() * 1.9) + 0.1, 1);
            ppa.HandlingAbilityTurns = (float)Math.Round((Helper.Rndm.NextDouble() * 1.9) + 0.1, 1);
            ppa.HandlingAbilityBurstTireMult = Helper.Rndm.Next(-2, 1);
            // The exhaustion values are drawn small and scaled by 1000, so a draw of 5 gives 5000.
            ppa.ExhaustionDuration = Helper.Rndm.Next(3, 10) * 1000;
            ppa.ExhaustionInterval = Helper.Rndm.Next(20, 60) * 1000;
            ppa.BurstTireSurrenderMult = Helper.Rndm.Next(0, 3);
            ppa.SurrenderChanceTireBurst = Helper.Rndm.Next(0, 25);
            ppa.SurrenderChanceTireBurstAndCrashed = Helper.Rndm.Next(10, 40);
            ppa.SurrenderChanceCarBadlyDamaged = Helper.Rndm.Next(0, 20);
            ppa.SurrenderChancePitted = Helper.Rndm.Next(1, 20);
            ppa.SurrenderChancePittedAndCrashed = Helper.Rndm.Next(1, 30);
            ppa.SurrenderChancePittedAndSlowedDown = Helper.Rndm.Next(0, 25);
            ppa.AverageBurstTireSurrenderTime = Helper.Rndm.Next(30, 120);
            ppa.AverageSurrenderTime = Helper.Rndm.Next(750, 10000);
        }

        internal static bool IsPedExcludedFromCustomAttributes(Ped ped)
        {
            return ExcludedPedsFromCustomAttributes.Contains(ped);
        }

        /// <summary>
        /// Looks for a road-edge spot about distanceFromVehicle along the vehicle's forward vector.
        /// It does not return until one is found, so the caller waits through every retry, and the
        /// outputs keep their zero defaults until then.
        /// </summary>
        internal static void FindSuitableSpikePosition(Vehicle vehicleToSpike, float distanceFromVehicle, out Rage.Vector3 position, out float heading, out bool isOnHighway)
        {
            // Mirrors center through point, so the result lies as far beyond point as center lies
            // before it: center (0,0,0) and point (10,0,0) give (20,0,0).
            Rage.Vector3 CalculateOppositePoint(Rage.Vector3 center, Rage.Vector3 point)
            {
                Rage.Vector3 difference = center - point;
                return point - difference;
            }

            position = Rage.Vector3.Zero;
            heading = 0;
            isOnHighway = false;

            bool positionFound = false;
            while (!positionFound)
            {
                Rage.GameFiber.Yield();

                // Since we need to check if the user is at a junction, we will find the closest vehicle node in pursuit and loop until one that is not a junction is found
                if (NativeFunctions.FindSpawnPointInDirection(vehicleToSpike.Position, vehicleToSpike.ForwardVector, distanceFromVehicle, out Rage.Vector3 nodePosition))
                {
                    // A point beyond the found node, on the line from the vehicle, passed as the
                    // direction the next-node lookup should favour.
                    Rage.Vector3 spawnPointInOppositeDirection = CalculateOppositePoint(vehicleToSpike.Position, nodePosition);

                    if (NativeFunctions.GetNextClosestVehicleNodeFavorDirection(nodePosition, spawnPointInOppositeDirection, 1, out Rage.Vector3 closestNode, out float closestNodeHeading, 1, 3, 0))
                    {
                        if (NativeFunctions.GetVehicleNodeProperties(closestNode, out int density, out Natives.Enums.EVehicleNodeProperties props))
                        {
                            // A junction node restarts the whole search from the vehicle's current
                            // position, which can change between attempts.
                            if (NodeHelper.IsNodeJunction(props))
                            {
                                Logger.LogDebug($"Spikestrip - Was at junction, retrying...");
                                continue;
                            }

                            if (NativeFunctions.GetRoadBoundaryUsingHeading(closestNode, closestNodeHeading, out Rage.Vector3 roadPosition))
                            {
                                Logger.LogDebug($"Spikestrip - Found location");
                                if (props.HasFlag(Natives.Enums.EVehicleNodeProperties.Highway)) isOnHighway = true;
                                position = roadPosition;
                                heading = closestNodeHeading;
                                positionFound = true;
                            }
                            else
                            {
                                Logger.LogDebug($"Spikestrip - Unable to get road boundary, retrying...");
                                continue;
                            }
                        }
                        else
                        {
                            Logger.LogDebug($"Spikestrip - Unable to get node properties, retrying...");
                            continue;
                        }
                    }
                    else
                    {
                        Logger.LogDebug($"Spikestrip - Couldnt find node, retrying...");
                        continue;
                    }
                }
                else
                {
                    Logger.LogDebug($"Spikestrip - No spawnpoints found, retrying...");
                    continue;
                }
            }
        }
    }
}
