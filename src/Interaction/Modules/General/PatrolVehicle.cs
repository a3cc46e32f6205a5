/*
 * Finds law-enforcement vehicles near the player and walks the player through taking loadout
 * weapons from them or putting them back. Every lookup starts from GetNearbyPatrolVehicles. That
 * method filters the vehicles returned for the player by model, and can also drop non-car types,
 * vehicles a stopped ped is leaning on, and moving vehicles. The distance and facing helpers then
 * pick one candidate from that set and reject it if it is beyond a maximum range. GrabStoreWeapon
 * runs as one blocking sequence on the calling GameFiber: walk to the trunk or a front door, open
 * it, animate, play a sound, then give or remove the weapon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PolicingRedefined.Engine.Sound;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Managers;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;
using PolicingRedefined.Engine.Natives;
using Rage;

namespace PolicingRedefined.Interaction.Modules.General
{
    /// <summary>
    ///     Class for interacting with a patrol vehicle from a scripting perspective, not for achieving functionality for
    ///     natural tasks in empty slots, such as vehicle opening.
    /// </summary>
    internal static class PatrolVehicle
    {
        #region Methods

        /// <summary>
        ///     Gets the closest patrol vehicle to the player.
        /// </summary>
        internal static Vehicle GetClosestPatrolVehicle(bool includeLeaningChecks, bool stopped, bool onlyCars = true)
        {
            // No range limit is applied here beyond what GetNearbyPatrolVehicles returns, unlike
            // the WithinDistance and PlayerIsFacing variants.
            return GetNearbyPatrolVehicles(includeLeaningChecks, stopped, onlyCars).GetByShortestDistanceTo(Helper.MainPlayer);
        }

        /// <summary>
        ///     Gets the closest patrol vehicle to the player within a specified distance.
        /// </summary>
        internal static bool GetClosestPatrolVehicleWithinDistance(out Vehicle patrolVehicle, bool includeLeaningChecks = false, bool stopped = true, float maxDistance = 8f, bool onlyCars = true)
        {
            // The out value must be assigned on every path, so null paired with false means no
            // usable vehicle was found.
            patrolVehicle = null;

            Vehicle[] nearbyVehicles = GetNearbyPatrolVehicles(includeLeaningChecks, stopped, onlyCars);
            // An empty candidate set is caught before the closest vehicle is picked, so the
            // distance check below only runs on a real vehicle.
            if (nearbyVehicles.Length == 0)
            {
                return false;
            }

            Vehicle closestVehicle = nearbyVehicles.GetByShortestDistanceTo(Helper.MainPlayer);
            // For example, if the closest candidate is 9 units away and maxDistance is the default
            // 8, the method returns false and patrolVehicle stays null.
            if (closestVehicle.DistanceTo(Helper.MainPlayer) > maxDistance)
            {
                return false;
            }

            patrolVehicle = closestVehicle;
            return true;
        }

        /// <summary>
        ///     Determines the closest patrol vehicle along the player's forward axis.
        /// </summary>
        internal static bool GetClosestPatrolVehiclePlayerIsFacing(out Vehicle patrolVehicle, float maxDistance = 8f, float? angleTolerance = null, bool includeLeaningChecks = false, bool stopped = true, bool onlyCars = true)
        {
            patrolVehicle = null;

            Vehicle[] nearbyVehicles = GetNearbyPatrolVehicles(includeLeaningChecks, stopped, onlyCars);
            if (nearbyVehicles.Length == 0)
            {
                return false;
            }

            // When angleTolerance is null, the choice is by distance only; otherwise the tolerance
            // is passed to GetByShortestDistanceAndAngleTo.
            Vehicle closestVehicle = angleTolerance is null
                                         ? nearbyVehicles.GetByShortestDistanceTo(Helper.MainPlayer)
                                         : nearbyVehicles.GetByShortestDistanceAndAngleTo(Helper.MainPlayer, (float)angleTolerance);

            // The range check applies to whichever vehicle was chosen, so a facing match that is
            // too far away is still rejected.
            if (closestVehicle.DistanceTo(Helper.MainPlayer) > maxDistance)
            {
                return false;
            }

            patrolVehicle = closestVehicle;
            return true;
        }

        /// <summary>
        ///     Determines if anybody is leaning against the vehicle.
        /// </summary>
        internal static bool IsAnyPedLeaningAgainstPatrolVehicle(Vehicle vehicle)
        {
            // The Exists() guard skips peds whose lean target no longer exists before comparing it
            // by reference with the given vehicle.
            return PedStopController.StoppedPeds.Any(ped => ped.Value.LeanVeh.VehicleLeaningAgainst.Exists() && ped.Value.LeanVeh.VehicleLeaningAgainst == vehicle);
        }

        /// <summary>
        ///     Determines which front door is closest to the player.
        /// </summary>
        internal static Vector3 GetClosestFrontDoorEntrypoint(Vehicle veh, Ped ped)
        {
            Vector3 driverSeatEntryPosition = veh.GetDoorEntryPosition("seat_dside_f", Occupant.ESideOfVehicle.LeftSide);
            Vector3 passengerSeatEntryPosition = veh.GetDoorEntryPosition("seat_pside_f", Occupant.ESideOfVehicle.RightSide);

            // Squared distances keep the comparison cheap without changing the order; a tie goes
            // to the passenger side because the test is a strict less-than.
            return ped.DistanceSquared(driverSeatEntryPosition) < ped.DistanceSquared(passengerSeatEntryPosition)
                       ? driverSeatEntryPosition
                       : passengerSeatEntryPosition;
        }

        /// <summary>
        ///     Determines which front door is closest to the player.
        /// </summary>
        internal static Vector3 GetClosestFrontDoorEntrypoint(Vehicle veh, Ped ped, out float headingToFace, out bool isDriversSide)
        {
            Vector3 driverSeatEntryPosition = veh.GetDoorEntryPosition("seat_dside_f", Occupant.ESideOfVehicle.LeftSide, out float leftDoorHeading);
            Vector3 passengerSeatEntryPosition = veh.GetDoorEntryPosition("seat_pside_f", Occupant.ESideOfVehicle.RightSide, out float rightDoorHeading);

            // Same side choice as the overload above, but it also reports the chosen door's
            // heading and whether it is the driver side, for the walk in GrabStoreWeapon.
            if (ped.DistanceSquared(driverSeatEntryPosition) < ped.DistanceSquared(passengerSeatEntryPosition))
            {
                isDriversSide = true;
                headingToFace = leftDoorHeading;
                return driverSeatEntryPosition;
            }

            isDriversSide = false;
            headingToFace = rightDoorHeading;
            return passengerSeatEntryPosition;
        }

        /// <summary>
        ///     Grabs the specified weapon.
        /// </summary>
        internal static void GrabStoreWeapon(Vehicle veh, LoadoutWeapon weapon, bool grab)
        {
            bool useTrunk = false;
            // Index 0 is used for the driver side and index 1 for the passenger side in
            // WalkToFrontDoor below.
            VehicleDoor[] door = veh.GetDoors();

            // Opens the nearer front door only if it is less than 70 percent open, waits up to
            // 5000 ms for it to reach that ratio, and then walks to the entry point.
            void WalkToFrontDoor()
            {
                Vector3 entryPoint = GetClosestFrontDoorEntrypoint(veh, Helper.MainPlayer, out float headingToFace, out bool isDriversSide);

                if (isDriversSide)
                {
                    // Open door if not open already
                    if (door[0].AngleRatio < 0.7f)
                    {
                        NativeFunctions.TaskOpenVehicleDoor(Helper.MainPlayer, veh, 10000, -1, 1f);
                        GameFiber.WaitUntil(() => door[0].AngleRatio >= 0.7f, 5000);
                    }
                }
                else
                {
                    // Open door if not open already
                    if (door[1].AngleRatio < 0.7f)
                    {
                        NativeFunctions.TaskOpenVehicleDoor(Helper.MainPlayer, veh, 10000, 0, 1f);
                        GameFiber.WaitUntil(() => door[1].AngleRatio >= 0.7f, 5000);
                    }
                }

                // Waits for the walk task to finish, so the grab animation starts only once the
                // player is at the door facing the returned heading.
                Helper.MainPlayer.Tasks.GoStraightToPosition(entryPoint, 1f, headingToFace, 0.5f, 15000).WaitForCompletion();
            }

            switch (weapon.WeaponLocation)
            {
                case WeaponLocation.Trunk:
                    useTrunk = true;
                    GoToTrunk(Helper.MainPlayer, veh, 1f, 1f);
                    break;

                case WeaponLocation.FrontDoors:
                    WalkToFrontDoor();
                    break;

                // Chooses the nearer of the trunk (the "boot" bone) and the nearest front-door
                // entry point; for example, trunk 9 against door 4 in squared distance picks the
                // door, and a tie picks the trunk because the test is strict.
                case WeaponLocation.Any:
                default:
                    Vector3 entryPoint = GetClosestFrontDoorEntrypoint(veh, Helper.MainPlayer, out float _, out bool _);
                    float frontDoorDistance = entryPoint.DistanceSquared(Helper.MainPlayer);

                    Vector3 trunkPosition = veh.GetBonePosition("boot");
                    float trunkDistance = trunkPosition.DistanceSquared(Helper.MainPlayer);

                    if (trunkDistance > frontDoorDistance)
                    {
                        WalkToFrontDoor();
                    }
                    else
                    {
                        useTrunk = true;
                        GoToTrunk(Helper.MainPlayer, veh, 1f, 1f);
                    }

                    break;
            }

            // The trunk is only toggled when it is closed; the 500 ms wait gives it time to open
            // before the grab animation plays.
            if (useTrunk && !veh.IsTrunkOpen())
            {
                veh.OpenCloseTrunk(Helper.MainPlayer, false);
                GameFiber.Wait(500);
            }

            // The sound is played at the player's right hand 500 ms into the grab animation, and
            // the weapon changes hands 2000 ms after that.
            GeneralAnimations.GrabFromVehicle(Helper.MainPlayer, true);
            GameFiber.Wait(500);
            PRSoundPlayer.PlaySound3D(ESoundContext.RetrieveVehicleWeapon, Helper.MainPlayer.GetBonePosition(PedBoneId.RightHand));

            GameFiber.Wait(2000);
            if (grab)
            {
                GiveWeapon(weapon);
            }
            else
            {
                RemoveWeapon(weapon);
            }

            GameFiber.Wait(2000);
            // Clears the player's tasks, which ends the grab animation before any racking
            // animation starts.
            Helper.MainPlayer.Tasks.Clear();

            // The racking animation plays only when a weapon is taken out, never when one is
            // stored.
            if (UseRackingAnimation(weapon) && grab)
            {
                GameFiber.Wait(500);
                PoliceAnimations.RackAR(Helper.MainPlayer);
            }
        }

        /// <summary>
        ///     Gives the player the specified weapon using the specified loadout item.
        /// </summary>
        internal static void GiveWeapon(LoadoutWeapon weapon, bool equipNow = true)
        {
            // The weapon must be given first, because the components and tint below are applied to
            // that weapon's hash.
            Helper.MainPlayer.Inventory.GiveNewWeapon(weapon.WeaponHash, (short)weapon.WeaponAmmo, equipNow);

            // A null component list is treated as empty, so no components are added.
            foreach (WeaponComponent component in weapon.WeaponComponents ?? Array.Empty<WeaponComponent>())
            {
                NativeFunctions.GiveWeaponComponent(Helper.MainPlayer, weapon.WeaponHash, component.ComponentHash);
            }

            // A tint index of -1 leaves the weapon's tint untouched.
            if (weapon.WeaponTintIndex != -1)
            {
                NativeFunctions.SetWeaponTint(Helper.MainPlayer, weapon.WeaponHash, weapon.WeaponTintIndex);
            }
        }

        /// <summary>
        ///     Determines whether the player has any of their loadout weapons.
        /// </summary>
        internal static bool DoesPlayerHaveAnyWeapon()
        {
            // Checks every weapon available from patrol vehicles, not just the current loadout,
            // and stops at the first one the player holds.
            return LoadoutManager.AllPatrolVehicleWeapons.Any(DoesPlayerHaveWeapon);
        }

        /// <summary>
        ///     Determines whether the player has the specified weapon.
        /// </summary>
        internal static bool DoesPlayerHaveWeapon(LoadoutWeapon weapon)
        {
            // Matches on weapon hash only, so a held weapon counts even if its components or tint
            // differ from the loadout.
            return Helper.MainPlayer.Inventory.Weapons.Contains(weapon.WeaponHash);
        }

        /// <summary>
        ///     Removes the specified weapon from the player.
        /// </summary>
        internal static void RemoveWeapon(LoadoutWeapon weapon)
        {
            Helper.MainPlayer.Inventory.Weapons.Remove(weapon.WeaponHash);
        }

        /// <summary>
        ///     Refills the player's weapon ammo back to it's max loadout.
        /// </summary>
        internal static void RefillPlayerWeaponAmmo()
        {
            // Only weapons the player still holds are touched, and their ammo is set to the
            // loadout amount rather than topped up by a difference.
            foreach (LoadoutWeapon weapon in LoadoutManager.CurrentLoadout.LoadoutWeapons)
            {
                if (DoesPlayerHaveWeapon(weapon))
                {
                    NativeFunctions.SetWeaponAmmo(Helper.MainPlayer, weapon.WeaponHash, weapon.WeaponAmmo);
                }
            }
        }

        /// <summary>
        ///     Makes the specified ped walk to the trunk.
        /// </summary>
        internal static void GoToTrunk(Ped ped, Vehicle veh, float speed, float distanceThreshold)
        {
            // The trunk bone is turned into a vehicle-local offset, moved one unit along the
            // vehicle's local south axis, and turned back into a world position, so the target
            // follows the vehicle's rotation.
            Vector3 trunkCenter = veh.GetBonePosition("boot");
            Vector3 positionOffsetForTrunk = veh.GetPositionOffset(trunkCenter);

            Vector3 positionForWalking = veh.GetOffsetPosition(positionOffsetForTrunk + Vector3.WorldSouth);

            // Walk to the position and wait until the task has finished
            ped.Tasks.FollowNavigationMeshToPosition(positionForWalking, veh.Heading, speed, distanceThreshold)
               .WaitForCompletion(20000);
        }

        /// <summary>
        ///     Gets any nearby patrol vehicles
        /// </summary>
        /// <param name="includeLeaningChecks">Should we double check if any suspects are leaning on the vehicle?</param>
        /// <param name="stopped">Should it be stopped?</param>
        /// <param name="onlyCars">Should only cars count?</param>
        internal static Vehicle[] GetNearbyPatrolVehicles(bool includeLeaningChecks = false, bool stopped = true, bool onlyCars = true)
        {
            // Every candidate must have a law-enforcement model; the three flags only narrow that
            // set further.
            return Helper.MainPlayer.GetNearbyVehicles(16)
                         .Where(i =>
                                {
                                    if (i.Model.IsLawEnforcementVehicle)
                                    {
                                        // Motorbikes and other land vehicles are not in this list,
                                        // so they still pass when onlyCars is true.
                                        if (onlyCars && (i.Model.IsPlane || i.Model.IsHelicopter || i.Model.IsBoat || i.Model.IsSubmarine || i.Model.IsTrain))
                                        {
                                            return false;
                                        }

                                        if (includeLeaningChecks && IsAnyPedLeaningAgainstPatrolVehicle(i))
                                        {
                                            return false;
                                        }

                                        // With stopped set, a vehicle passes only at a speed of
                                        // 0.5 or less; with it cleared, speed is ignored.
                                        return !stopped || i.Speed <= 0.5f;
                                    }

                                    return false;
                                })
                         .ToArray();
        }

        /// <summary>
        ///     Determines whether the weapon should use a rack animation
        /// </summary>
        internal static bool UseRackingAnimation(LoadoutWeapon weapon) => weapon.UseRackingAnimation;

        #endregion
    }
}
