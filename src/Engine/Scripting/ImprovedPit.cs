/*
 * When an LSPD First Response pursuit starts, this code tracks the suspects who are in vehicles
 * and, while the pursuit lasts, pushes a suspect's car when the player's car rams it from behind
 * at speed, giving a stronger PIT manoeuvre. SubscribeToPursuitEvents hooks the pursuit-start
 * event and Clear unhooks it. Each pursuit start runs a fiber that waits two seconds, then starts
 * a second fiber that keeps a shared set of suspect/vehicle pairs up to date. The first fiber
 * reads that set every tick to check for contact and apply force. Each loop stops when its own
 * pursuit check fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;

using Rage;
using Rage.Native;

namespace PolicingRedefined.Engine.Scripting
{
    internal static class ImprovedPit
    {
        /// <summary>
        /// Compared against squared distances, so 36 means the two vehicles must be within 6
        /// metres.
        /// </summary>
        private const float VehDistSq = 36.0f;

        internal static void SubscribeToPursuitEvents()
        {
            Events.OnPursuitStarted += Events_OnPursuitStarted;
        }

        internal static void Clear()
        {
            // Only stops future pursuits from being handled; fibers already running keep going
            // until their pursuit ends.
            Events.OnPursuitStarted -= Events_OnPursuitStarted;
        }

        private static void Events_OnPursuitStarted(LHandle handle)
        {
            GameFiber.StartNew(() =>
            {
                GameFiber.Wait(2000);

                HashSet<PursuitSuspect> pursuitSuspects = new();

                if (!Utility.Helpers.PursuitHelper.GetPursuitSuspects(handle, out Ped[] pursuitPeds))
                {
                    Logger.LogWarn($"pursuitPeds was null");
                    return;
                }

                // Tracker fiber. It adds suspects and prunes stale ones every tick, sharing
                // pursuitSuspects with the force loop below.
                GameFiber.StartNew(() =>
                {
                    while (Utility.Helpers.PursuitHelper.IsPursuitActive && Utility.Helpers.PursuitHelper.GetPursuitSuspects(handle, out pursuitPeds))
                    {
                        GameFiber.Yield();

                        // The duplicate check compares only the Ped, so each ped is tracked once.
                        // Its vehicle is the one recorded when it was added.
                        foreach (Ped iPed in pursuitPeds.Where(i => i.IsAvailable() && pursuitSuspects.All(j => j.Ped != i) && i.IsInAnyVehicle(true)))
                        {
                            pursuitSuspects.Add(new(iPed, iPed.LastVehicle));
                            Logger.LogDebug($"Added entry to 'pursuitSuspects'");
                        }

                        // ToList takes a snapshot so entries can be removed from the set while it
                        // is being looped over.
                        foreach (PursuitSuspect iEntry in pursuitSuspects.Where(i => !i.Ped.IsAvailable() || !i.Vehicle.IsValid() || !i.Ped.IsInAnyVehicle(true)).ToList())
                        {
                            pursuitSuspects.Remove(iEntry);
                            Logger.LogDebug($"Removed entry from 'pursuitSuspects'");
                        }
                    }

                    pursuitSuspects.Clear();
                });

                while (Functions.GetActivePursuit() is not null)
                {
                    GameFiber.Yield();

                    if (Helper.MainPlayer.IsAvailable() && Helper.CurrentPlayerVehicle.Exists())
                    {
                        // Iterates a copy because stale entries are removed inside the loop.
                        foreach (PursuitSuspect iEntry in pursuitSuspects.ToList())
                        {
                            Ped iSuspect = iEntry.Ped;
                            Vehicle iSuspectVeh = iEntry.Vehicle;

                            if (!iSuspect.IsAvailable() || !iSuspectVeh.Exists())
                            {
                                pursuitSuspects.Remove(iEntry);
                                continue;
                            }

                            Vector3 fMainPlayerDir = Helper.MainPlayer.Direction;
                            Vector3 fSuspectDir = iSuspect.Direction;

                            // Ped directions are unit vectors, so a dot product above 0.8 means
                            // their headings are less than about 37 degrees apart.
                            float dot = Vector3.Dot(fMainPlayerDir, fSuspectDir);

                            if (dot > 0.8f                                                                 // Player and the suspect are facing in the same direction
                                && MathHelper.ConvertMetersPerSecondToMilesPerHour(Helper.MainPlayer.Speed) > 45   // Player is going at least 45mph
                                && iSuspect.IsAvailable() && iSuspect.IsInAnyVehicle(true)              // Suspect is available and is inside a vehicle
                                && iSuspectVeh.Exists()                                                // Suspect's vehicle exists
                                && Helper.CurrentPlayerVehicle.DistanceSquared(iSuspectVeh) < VehDistSq // Player's vehicle is within the general pit range
                                && NativeFunctions.IsEntityTouchingEntity(Helper.CurrentPlayerVehicle, iSuspectVeh))   // Player's vehicle is touching the suspect's vehicle
                            {
                                // Points 35% of each model's length behind the suspect's centre
                                // and ahead of the player's centre, roughly the rear and front
                                // bumpers.
                                Vector3 suspectVehRear = iSuspectVeh.GetOffsetPositionFront(iSuspectVeh.Model.Dimensions.Y * -0.35f);
                                Vector3 fMainPlayerVehFront = Helper.CurrentPlayerVehicle.GetOffsetPositionFront(Helper.CurrentPlayerVehicle.Model.Dimensions.Y * 0.35f);

                                Vector3 diff = suspectVehRear - fMainPlayerVehFront;
                                // The push point lies beyond the suspect's rear by the same gap as
                                // between the bumpers, given in the suspect vehicle's local space.
                                Vector3 forceOffset = iSuspectVeh.GetPositionOffset(suspectVehRear + diff);

                                // Bumpers must be closer than 1.15 times the sum of the
                                // half-widths. For two 2 m wide cars that is (1 + 1) * 1.15 = 2.3
                                // m.
                                if (diff.Length() < (iSuspectVeh.Model.Dimensions.X * 0.5f + Helper.CurrentPlayerVehicle.Model.Dimensions.X * 0.5f) * 1.15f)
                                {
                                    if (iSuspect.IsAvailable() && iSuspectVeh.Exists())
                                    {
                                        // The push points from the player toward the suspect. It
                                        // scales with player speed in mph, the difficulty setting
                                        // and 0.006. At 60 mph with a multiplier of 1, its size is
                                        // 60 * 0.006 = 0.36.
                                        Vector3 force = (iSuspectVeh.Position - Helper.CurrentPlayerVehicle.Position).ToNormalized();
                                        force *= MathHelper.ConvertMetersPerSecondToMilesPerHour(Helper.MainPlayer.Speed);
                                        force *= (float)PRSettingsHolder.ISettings.PitDifficultyMultiplier * 0.006f;

                                        // The offset is clamped to plus or minus the suspect
                                        // model's width and length, so the force acts within the
                                        // car's footprint.
                                        NativeFunction.Natives.APPLY_FORCE_TO_ENTITY(iSuspectVeh, 1, force.X, force.Y, force.Z, MathHelper.Clamp(forceOffset.X, -iSuspectVeh.Model.Dimensions.X, iSuspectVeh.Model.Dimensions.X), MathHelper.Clamp(forceOffset.Y, -iSuspectVeh.Model.Dimensions.Y, iSuspectVeh.Model.Dimensions.Y), 0f, 0, false, true, true, false, true);
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Pairs a suspect with the vehicle recorded when it was added. Record equality compares
        /// both fields.
        /// </summary>
        private record struct PursuitSuspect : IEquatable<PursuitSuspect>
        {
            private readonly Ped _ped;
            private readonly Vehicle _vehicle;

            internal readonly Ped Ped => _ped;
            internal readonly Vehicle Vehicle => _vehicle;

            public PursuitSuspect(Ped ped, Vehicle vehicle)
            {
                _ped = ped;
                _vehicle = vehicle;
            }
        }
    }
}
