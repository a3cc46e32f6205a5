using LSPD_First_Response.Mod.API;
using Microsoft.CSharp.RuntimeBinder;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Settings;
using Rage;
using Rage.Native;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PolicingRedefined.Engine.Utility.Extensions
{
    static class VehicleExtensions
    {
        internal static readonly string[] SeatBones = new[]
        {
            "seat_dside_f",
            "seat_pside_f",
            "seat_dside_r",
            "seat_pside_r",
            "seat_dside_r1",
            "seat_pside_r1",
            "seat_dside_r2",
            "seat_pside_r2",
            "seat_dside_r3",
            "seat_pside_r3",
            "seat_dside_r4",
            "seat_pside_r4",
            "seat_dside_r5",
            "seat_pside_r5",
            "seat_dside_r6",
            "seat_pside_r6",
            "seat_dside_r7",
            "seat_pside_r7"
        };

        private static readonly string[] BikeSeatBones = new[]
        {
            "seat_f",
            "seat_r"
        };

        internal static readonly string[] DoorBones = new[]
        {
            "door_dside_f",
            "door_pside_f",
            "door_dside_r",
            "door_pside_r"
        };

        /// <summary>
        /// Must be assigned before any seat name lookup; while null, GetVehicleSeatName throws.
        /// </summary>
        internal static string[] SeatNames;

        internal static string[] BikeSeatNames;

        /// <summary>
        /// Gets a list of all the <see cref="Occupant"/>s inside this vehicle
        /// </summary>
        /// <param name="vehicle"></param>
        /// <returns><see cref="List{T}"/> of <see cref="Occupant"/>s of this vehicle.</returns>
        internal static List<Occupant> GetVehicleOccupants(this Vehicle vehicle)
        {
            var lst = new List<Occupant>();
            for (int i = 0; i < vehicle.Model.NumberOfSeats; i++)
            {
                // Loop index i is the occupant index (0 = driver). The game seat index is i - 1,
                // so the driver is -1. Names are looked up by i.
                var seatIndex = i - 1;
                if (!vehicle.IsSeatFree(seatIndex))
                {
                    lst.Add(new Occupant(vehicle, vehicle.GetPedOnSeat(seatIndex), seatIndex, vehicle.GetVehicleSeatName(i)));
                }
            }
            return lst;
        }

        internal static Vector3 GetDoorEntryPosition(this Vehicle veh, string seatBone, Occupant.ESideOfVehicle sideOfVehicle)
        {
            if (veh.HasBone(seatBone))
            {
                if (sideOfVehicle == Occupant.ESideOfVehicle.LeftSide)
                {
                    // The bone is moved into vehicle-local space and shifted 0.9 along local X
                    // (negative for the left side) before converting back to world space.
                    var off = veh.GetPositionOffset(veh.GetBonePosition(seatBone));
                    return veh.GetOffsetPosition(off + new Vector3(-0.9f, 0f, 0f));
                }
                var off2 = veh.GetPositionOffset(veh.GetBonePosition(seatBone));
                return veh.GetOffsetPosition(off2 + new Vector3(0.9f, 0f, 0f));
            }
            // Vector3.Zero means the bone is missing; callers must test for it.
            return Vector3.Zero;
        }

        /// <summary>
        /// Gets the entry position of the given seat bone of this vehicle.
        /// </summary>
        /// <param name="veh"></param>
        /// <param name="seatBone">Which seat will we check?</param>
        /// <param name="sideOfVehicle">The desired entry position in the given seat bone (relative to vehicle sides).</param>
        /// <returns>
        /// A <see cref="Vector3"/> representing the entry position on the 3D world.
        /// <para></para>
        /// <see cref="Vector3.Zero"/> if the vehicle doesn't have the given seat bone.
        /// </returns>
        internal static Vector3 GetDoorEntryPosition(this Vehicle veh, string seatBone, Occupant.ESideOfVehicle sideOfVehicle, out float headingToFaceVehicle)
        {
            if (veh.HasBone(seatBone))
            {
                if (sideOfVehicle == Occupant.ESideOfVehicle.LeftSide)
                {
                    var off = veh.GetPositionOffset(veh.GetBonePosition(seatBone));
                    // The heading is turned 90° from the vehicle's heading toward the side,
                    // matching the 0.9 offset below.
                    headingToFaceVehicle = MathHelper.RotateHeading(veh.Heading, -90f);
                    return veh.GetOffsetPosition(off + new Vector3(-0.9f, 0f, 0f));
                }
                var off2 = veh.GetPositionOffset(veh.GetBonePosition(seatBone));
                headingToFaceVehicle = MathHelper.RotateHeading(veh.Heading, 90f);
                return veh.GetOffsetPosition(off2 + new Vector3(0.9f, 0f, 0f));
            }
            headingToFaceVehicle = 0f;
            return Vector3.Zero;
        }

        /// <summary>
        /// Gets the seat name available in <see cref="PRSettingsHolder.LSettings"/>
        /// </summary>
        internal static string GetVehicleSeatName(this Vehicle vehicle, int occupantIndex)
        {
            var bikeOrBicycle = vehicle.IsBike || vehicle.IsBicycle;
            // Bike names are indexed by occupant index without a bounds check. Quad bikes and
            // jetskis use car names here but bike bones in GetVehicleSeatBone.
            return bikeOrBicycle ? BikeSeatNames[occupantIndex] : GetCarSeatName(occupantIndex);
        }

        internal static string GetVehicleSeatBone(this Vehicle vehicle, int seatIndex)
        {
            var isBike = vehicle.IsBike || vehicle.IsBicycle || vehicle.IsQuadBike || vehicle.Model.IsJetski;
            // seatIndex + 1 maps the driver seat -1 to array slot 0.
            return isBike ? BikeSeatBones[seatIndex + 1] : SeatBones[seatIndex + 1];
        }

        internal static bool IsTrunkOpen(this Vehicle vehicle)
        {
            var doors = vehicle.GetDoors();
            // Treats the last door as the trunk. An empty door array throws
            // IndexOutOfRangeException.
            return doors[doors.Length - 1].IsOpen;
        }

        internal static void RollWindow(this Vehicle vehicle, int index, bool down)
        {
            try
            {
                // Broken windows are skipped. Any exception is logged as a warning and not
                // rethrown.
                if (!Natives.NativeFunctions.IsVehicleWindowIntact(vehicle, index)) return;
                if (down) Natives.NativeFunctions.RollDownWindow(vehicle, index);
                else Natives.NativeFunctions.RollUpWindow(vehicle, index);
            }
            catch (Exception)
            {
                Logger.LogWarn($"Could not perform action on window '{index}' of vehicle '{vehicle.Model.Name}'.");
            }
        }

        internal static void SetHazardLights(this Vehicle vehicle, bool toggle)
        {
            if (toggle)
            {
                NativeFunction.Natives.xB5D45264751B7DF0(vehicle, 1, true);
                NativeFunction.Natives.xB5D45264751B7DF0(vehicle, 0, true);
                return;
            }
            vehicle.IndicatorLightsStatus = VehicleIndicatorLightsStatus.Off;
        }

        /// <summary>
        /// Gets the side where the player (<see cref="Helper.MainPlayer"/>) is in relation to the target vehicle.
        /// </summary>
        /// <returns><see cref="Occupant.ESideOfVehicle"/></returns>
        internal static Occupant.ESideOfVehicle GetEntitySideOfVehicle(this Vehicle veh)
        {
            return GetEntitySideOfVehicle(veh, Helper.MainPlayer);
        }

        /// <summary>
        /// Gets the side where the given entity is in relation to the target vehicle.
        /// </summary>
        /// <returns><see cref="Occupant.ESideOfVehicle"/></returns>
        internal static Occupant.ESideOfVehicle GetEntitySideOfVehicle(this Vehicle veh, Entity entity)
        {
            Vector3 entPos;
            if (entity is Ped ped)
            {
                entPos = ped.IsInAnyVehicle(false) ? ped.GetBonePosition(PedBoneId.Pelvis) : ped.Position;
            }
            else
            {
                entPos = entity.Position;
            }
            // Farther from the left position means right. Exactly equal distances give Unknown.
            // Peds in a vehicle are measured at the pelvis.
            if (entPos.DistanceSquared(veh.LeftPosition) > entPos.DistanceSquared(veh.RightPosition))
            {
                return Occupant.ESideOfVehicle.RightSide;
            }
            return entPos.DistanceSquared(veh.LeftPosition) < entPos.DistanceSquared(veh.RightPosition)
                ? Occupant.ESideOfVehicle.LeftSide
                : Occupant.ESideOfVehicle.Unknown;
        }

        internal static void RollDownWindowBasedOfPlayerSide(this Vehicle veh)
        {
            var side = veh.GetEntitySideOfVehicle();
            // Both RightSide and Unknown roll down window 1.
            veh.RollWindow(side == Occupant.ESideOfVehicle.LeftSide ? 0 : 1, true);
        }

        internal static bool CanDoorBeEntered(this VehicleDoor vehicleDoor)
        {
            // A zero entry position from the game is taken to mean the door cannot be entered.
            return Natives.NativeFunctions.GetEntryPosition(vehicleDoor) != Vector3.Zero;
        }

        /// <summary>
        /// Gets a list of doors that an entity can use to get in or out of this vehicle.
        /// </summary>
        internal static List<VehicleDoor> GetVehicleDoors(this Vehicle vehicle, out VehicleDoor[] allDoors)
        {
            allDoors = vehicle.GetDoors();
            var lst = new List<VehicleDoor>();
            var count = allDoors.Length;
            // Boot and bonnet are assumed to be the last entries of the door array. Each bone
            // present removes one door from the end.
            if (vehicle.HasBone("boot")) count--;
            if (vehicle.HasBone("bonnet")) count--;

            for (var i = 0; i < count; i++)
            {
                lst.Add(allDoors[i]);
            }
            return lst;
        }

        /// <summary>
        /// Gets the list of doors that are confirmed to be entry/exit doors for this vehicle.
        /// </summary>
        /// <param name="excludeWarpOnly">If we should aldo exclude vehicle seats that are detected as "warp only"
        /// <para>
        /// Warp only refers to a seat that gets exited with a warp task and there is no need for exiting manually
        /// by opening the door (think of sliding off/warping off)
        /// </para>
        /// </param>
        /// <returns>A <see cref="List{T}"/> of <see cref="VehDoor"/></returns>
        internal static List<VehDoor> GetEnterableDoors(this Vehicle vehicle, bool excludeWarpOnly = true)
        {
            var doors = vehicle.GetDoors();
            var lst = new List<VehDoor>();
            // Only the first four doors are considered. Door i is paired with seat i - 1 for the
            // warp-only test.
            var count = Math.Min(doors.Length, 4);
            for (var i = 0; i < count; i++)
            {
                var door = doors[i];
                if (door.CanDoorBeEntered())
                {
                    if (excludeWarpOnly && Natives.NativeFunctions.IsSeatWarpOnly(vehicle, i - 1)) continue;
                    lst.Add(new VehDoor(door));
                }
            }
            return lst;
        }

        internal static Vector3 GetDirectionBasedOnVehicleSide(this Vehicle vehicle)
        {
            var dir = vehicle.GetEntitySideOfVehicle() == Occupant.ESideOfVehicle.LeftSide ? vehicle.LeftPosition : vehicle.RightPosition;
            // Points from the vehicle centre toward the side the player is on.
            // GetHeadingBasedOnVehicleSide negates it so the heading faces the vehicle.
            dir -= vehicle.Position;
            dir = dir.ToNormalized();
            return dir;
        }

        internal static float GetHeadingBasedOnVehicleSide(this Vehicle vehicle)
        {
            var dir = vehicle.GetDirectionBasedOnVehicleSide();
            dir *= -1f;
            return MathHelper.ConvertDirectionToHeading(dir);
        }

        internal static bool IsDoorOpen(this VehicleDoor vehicleDoor)
        {
            // Only an angle ratio above 0.7 counts as open; a partly open door does not.
            return vehicleDoor.AngleRatio > 0.7f;
        }

        internal static void OpenCloseTrunk(this Vehicle veh, Ped ped, bool fromGeneralMenu)
        {
            if (fromGeneralMenu)
            {
                Interaction.Modules.General.GeneralMenu.Menu.Close();
            }
            var dict = new AnimationDictionary("rcmnigel3_trunk");
            var position = veh.GetBonePosition("boot");
            var offsetPosition = veh.GetPositionOffset(position);
            var entryPosition = veh.GetOffsetPosition(offsetPosition + Vector3.WorldSouth);
            var doors = veh.GetDoors();
            NativeFunction.Natives.xA53ED5520C07654A(ped, veh, false);
            // Waits at most 20 seconds for the walk and then carries on even if the ped has not
            // arrived.
            ped.Tasks.FollowNavigationMeshToPosition(entryPosition, veh.Heading, 1f, 0.5f).WaitForCompletion(20_000);
            if (!veh.IsTrunkOpen())
            {
                ped.TaskPlayAnim(dict, "out_trunk_trevor", 2.5f, AnimationFlags.None);
                GameFiber.Wait(800);
                // Checked again after the wait, so a trunk opened in the meantime is not opened
                // twice.
                if (!doors[doors.Length - 1].IsOpen)
                {
                    doors[doors.Length - 1].Open(false);
                }
                NativeFunction.Natives.xA53ED5520C07654A(ped, veh, true);
                GameFiber.Wait(600);
                NativeFunction.Natives.x28004F88151E03E0(ped, "out_trunk_trevor", "rcmnigel3_trunk", 1f);
            }
            else
            {
                ped.TaskPlayAnim(new AnimationDictionary("rcmepsilonism8"), "bag_handler_close_trunk_walk_left", 1f, AnimationFlags.None);
                NativeFunction.Natives.xA53ED5520C07654A(ped, veh, true);
                GameFiber.Wait(2_100);
                doors[doors.Length - 1].Close(false);
                GameFiber.Wait(800);
                NativeFunction.Natives.x28004F88151E03E0(ped, "bag_handler_close_trunk_walk_left", "rcmepsilonism8", 1f);
            }
        }

        /// <summary>
        /// Determines whether or not is <see cref="Vehicle"/> behind this <see cref="Vehicle"/>.
        /// </summary>
        /// <param name="target">This vehicle</param>
        /// <param name="other">The other vehicle</param>
        /// <returns><see cref="true"/> or <see cref="false"/></returns>
        internal static bool IsVehicleBehindTarget(this Vehicle target, Vehicle other)
        {
            var direction = (other.Position - target.Position).ToNormalized();
            // A negative dot product means other lies behind target's forward direction. A vehicle
            // exactly beside it (dot 0) is not behind.
            return Vector3.Dot(direction, target.ForwardVector) < 0f;
        }

        /// <summary>
        /// Gets the last seat index that is free in this vehicle.
        /// </summary>
        /// <param name="vehicle"></param>
        /// <returns>The desired seat index, <see cref="null"/> if no seat free in vehicle or couldn't determine the seat index.</returns>
        internal static int? GetLastFreeSeatIndex(this Vehicle vehicle)
        {
            var seats = vehicle.Model.NumberOfSeats;
            // Walks seats from last to first and returns the game seat index (i - 1). The driver
            // seat -1 is returned only if no other seat is free. default here is null.
            for (var i = seats - 1; i >= 0; i--)
            {
                if (vehicle.IsSeatFree(i - 1)) return i - 1;
            }
            return default;
        }

        /// <summary>
        /// Gets the first passenger seat index that is free in this vehicle.
        /// </summary>
        /// <returns>The seat index, <see cref="null"/> if no passenger seat is free.</returns>
        internal static int? GetFreePassengerSeatIndex(this Vehicle vehicle)
        {
            // Passenger seat indices start at 0, so the driver is never returned.
            for (var i = 0; i < vehicle.PassengerCapacity; i++)
            {
                if (vehicle.IsSeatFree(i)) return i;
            }
            return default;
        }

        /// <summary>
        /// Gets the ped that last sat on the given seat of this vehicle.
        /// </summary>
        internal static Ped GetPreviousPedOnSeat(this Vehicle vehicle, int seatIndex)
        {
            return NativeFunction.Natives.x83F969AA1EE2A664<Ped>(vehicle, seatIndex);
        }

        /// <summary>
        /// Determines whether a vehicle is considered as an emergency or police vehicle
        /// </summary>
        /// <param name="vehicle"></param>
        /// <returns>true or false.</returns>
        internal static bool IsEmergencyVehicle(this Vehicle vehicle)
        {
            return vehicle.IsPoliceVehicle || vehicle.Model.IsEmergencyVehicle;
        }

        /// <summary>
        /// Open/Close vehicle back side doors
        /// </summary>
        internal static void ToggleBackDoors(this Vehicle vehicle, bool open)
        {
            var doors = vehicle.GetDoors();
            if (vehicle.HasBone("boot"))
            {
                // The last door is taken as the trunk only when a boot bone exists. Doors 2 and 3
                // are handled as the rear doors when present.
                if (open) doors[doors.Length - 1].Open(false);
                else doors[doors.Length - 1].Close(false);
            }
            if (doors.Length < 3) return;
            if (open) doors[2].Open(false);
            else doors[2].Close(false);
            if (doors.Length < 4) return;
            if (open) doors[3].Open(false);
            else doors[3].Close(false);
        }

        /// <summary>
        /// Rolls this vehicle's 4 main windows to the given state (<paramref name="down"/>)
        /// </summary>
        internal static void RollAllWindows(this Vehicle vehicle, bool down)
        {
            // Window indices 0–3 plus 6 and 7. Each goes through RollWindow, so missing or broken
            // windows are skipped.
            for (var i = 0; i < 4; i++) vehicle.RollWindow(i, down);
            vehicle.RollWindow(6, down);
            vehicle.RollWindow(7, down);
        }

        internal static void RandomizePlate(this Vehicle vehicle)
        {
            // Two digits, three uppercase letters and three digits, e.g. "12ABC345" (8
            // characters).
            var newPlate = $"{StringHelper.RandomNumeric(2)}{StringHelper.RandomUpper(3)}{StringHelper.RandomNumeric(3)}";
            vehicle.LicensePlate = newPlate;
        }

        internal static Natives.Enums.EVehicleTintLevel GetWindowTintLevel(this Vehicle vehicle)
        {
            var tint = (Natives.Enums.EVehicleTintLevel)Natives.NativeFunctions.GetVehicleWindowTint(vehicle);
            // The game's tint is used only when it is valid and the mod kit is not 0xFFFF.
            // Otherwise it is derived from the diffuse tint alpha.
            if (tint != Natives.Enums.EVehicleTintLevel.Invalid && Natives.NativeFunctions.GetVehicleModKit(vehicle) != 0xFFFF) return tint;

            // VLT = 100 × (1 − alpha/255), truncated to int: alpha 0 → 100, alpha 127 → 50, alpha
            // 255 → 0.
            var calculatedVLT = (int)(100f * (1f - Hooking.MemoryHooking.GetVehicleDiffuseTint(vehicle).Alpha / 255f));
            // Ranges are tested in this order and the first match wins if they overlap. No match
            // gives None.
            if (calculatedVLT >= Settings.PRSettingsHolder.ISettings.PureBlackTintMinVLT && calculatedVLT <= Settings.PRSettingsHolder.ISettings.PureBlackTintMaxVLT)
            {
                return Natives.Enums.EVehicleTintLevel.PureBlack;
            }
            if (calculatedVLT >= Settings.PRSettingsHolder.ISettings.DarkSmokeTintMinVLT && calculatedVLT <= Settings.PRSettingsHolder.ISettings.DarkSmokeTintMaxVLT)
            {
                return Natives.Enums.EVehicleTintLevel.DarkSmoke;
            }
            if (calculatedVLT >= Settings.PRSettingsHolder.ISettings.LightSmokeTintMinVLT && calculatedVLT <= Settings.PRSettingsHolder.ISettings.LightSmokeTintMaxVLT)
            {
                return Natives.Enums.EVehicleTintLevel.LightSmoke;
            }
            if (calculatedVLT >= Settings.PRSettingsHolder.ISettings.LimoTintMinVLT && calculatedVLT <= Settings.PRSettingsHolder.ISettings.LimoTintMaxVLT)
            {
                return Natives.Enums.EVehicleTintLevel.Limo;
            }
            return Natives.Enums.EVehicleTintLevel.None;
        }

        private static string GetCarSeatName(int i)
        {
            // Past the configured names, the name is built from the bone: side text plus its last
            // character, e.g. i = 8 ("seat_dside_r3") → LeftPassenger + "3". Above index 17 this
            // throws.
            return i < SeatNames.Length
                ? SeatNames[i]
                : (SeatBones[i].Contains("dside")
                    ? PRSettingsHolder.LSettings.LeftPassenger
                    : PRSettingsHolder.LSettings.RightPassenger) + SeatBones[i].Last().ToString();
        }
    }
}
