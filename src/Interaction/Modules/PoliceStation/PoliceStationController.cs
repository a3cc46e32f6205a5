/*
 * Runs a background fiber while the player is on duty. When an arrested suspect shares the
 * player's vehicle or is held in the player's grab, the fiber shows jail entry blips and marks the
 * nearest entry. If the player is stopped at that entry, it opens the drop-off menu. The menu
 * leads to one of two fiber-based hand-offs. TeleportToJail moves the player and suspects into the
 * cell interior, then returns the player when they use the leave point.
 * PassSuspectsToStationOfficers spawns officers who lead the suspects to the door and then removes
 * them. Three station arrays share one index order, and the static flags are shared between all of
 * these fibers.
 */
using Rage;
using PolicingRedefined.Backup.Customization;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using static PolicingRedefined.Engine.Utility.Extensions.VehicleExtensions;

namespace PolicingRedefined.Interaction.Modules.PoliceStation
{
    internal static class PoliceStationController
    {
        /// <summary>
        /// Compared against DistanceSquared, so 2.25 is a 1.5-unit radius around LeaveJailCoords.
        /// </summary>
        private const float LeaveJailDistSq = 2.25f;
        /// <summary>
        /// Model hash shared by both cell doors built in Initialize.
        /// </summary>
        private static readonly uint DefaultJailDoorModel = Game.GetHashKey("v_ilev_rc_door2");

        /// <summary>
        /// Left and right cell door positions, used with DefaultJailDoorModel to build the
        /// _jailDoor pair.
        /// </summary>
        private static readonly Vector3 LeftDoorCoords = new Vector3(469.9679f, -1014.452f, 26.53623f);
        private static readonly Vector3 RightDoorCoords = new Vector3(467.3716f, -1014.452f, 26.53623f);

        /// <summary>
        /// Cell spawn point with heading. TeleportToJail places the player and suspects here, and
        /// Initialize also uses it to resolve _interiorId.
        /// </summary>
        private static readonly Location JailInteriorCoords = new Location(468.5088f, -1011.8838f, 26.38636f, 359.5f);

        /// <summary>
        /// Leave point inside the cell; TeleportToJail draws a yellow marker here and checks the
        /// player's distance to it.
        /// </summary>
        private static readonly Vector3 LeaveJailCoords = new Vector3(468.6423f, -1013.634f, 25.38637f); 

        /// <summary>
        /// Interior handle resolved once in Initialize; IsInJailInterior compares the player's
        /// interior against it.
        /// </summary>
        private static uint _interiorId;

        private static readonly Vector3 VehicleEntryMarkerScale = new Vector3(2f, 2f, 2f);
        private static readonly Vector3 FootEntryMarkerScale = new Vector3(0.7f, 0.7f, 0.7f);
        /// <summary>
        /// Blips currently on the map; HideVisibleJails deletes them and empties the list.
        /// </summary>
        private static readonly List<Blip> JailBlips = new List<Blip>();

        /// <summary>
        /// True while a drop-off fiber runs. Process hides the blips and marker while it is set,
        /// and PassSuspectsToStationOfficers keeps player controls disabled for as long as it stays
        /// true.
        /// </summary>
        private static bool _isEnteringJail;
        
        /// <summary>
        /// A single marker reused each tick, with its position and scale reassigned to the current
        /// closest entry.
        /// </summary>
        private static readonly PositionMarker ClosestJailEntryMarker =
            PositionMarker.Cylinder(Vector3.Zero, Color.Blue);

        /// <summary>
        /// Stays at default (both items null) until Initialize runs; the ?. calls in
        /// SetJailDoorState then do nothing.
        /// </summary>
        private static (WorldDoor, WorldDoor) _jailDoor;

        /// <summary>
        /// These two flags record which blip set is shown. At most one of them is true, because
        /// each Show method runs after HideVisibleJails.
        /// </summary>
        private static bool _vehicleEntriesVisible;
        private static bool _footEntriesVisible;

        /// <summary>
        /// Only ever set to true in this class, so the jails notification appears once.
        /// </summary>
        private static bool _markClosestStationNotif;

        /// <summary>
        /// Foot entries, one per station. Index i refers to the same station in
        /// VehicleJailEntryPoints and JailDoorPoints, and GetFootJailEntry and GetJailDoorPosition
        /// rely on that shared order and length.
        /// </summary>
        private static readonly Vector3[] FootJailEntryPoints = new[]
        {
            new Vector3(469.0427f, -1021.564f, 28.19762f),
            new Vector3(-456.0433f, 6008.781f, 30.49011f),
            new Vector3(1854.244f, 3709.893f, 32.25798f),
            new Vector3(-2342.924f, 3239.27f, 32.0586f),

            new Vector3(1852.858f, 2585.815f, 44.672f),
            new Vector3(533.5505f, -24.83899f, 69.62952f),

            new Vector3(-560.1739f, -135.0705f, 37.15096f),
            new Vector3(-1115.272f, -850.7635f, 12.45677f),
            new Vector3(850.1168f, -1275.734f, 25.49336f),
            new Vector3(368.5746f, -1610.635f, 28.29193f),

            new Vector3(387.2054f, 789.5299f, 186.6933f),
            new Vector3(-862.1005f, -2386.008f, 12.94448f),

            new Vector3(-332.3119f, -2777.027f, 4.143961f),
            new Vector3(-1630.31f, -1013.28f, 12.11554f),
            new Vector3(-1315.614f, -1529.553f, 3.416846f),
            new Vector3(2522.153f, -413.0393f, 93.12003f),
        };

        /// <summary>
        /// Vehicle drop-off points, index-aligned with FootJailEntryPoints.
        /// </summary>
        private static readonly Vector3[] VehicleJailEntryPoints = new[]
        {
            new Vector3(476.4643f, -1023.136f, 26.06971f),
            new Vector3(-455.3764f, 6002.155f, 30.34055f),
            new Vector3(1859.643f, 3707.6f, 32.35382f),
            new Vector3(-2344.408f, 3246.771f, 31.82767f),

            new Vector3(1850.357f, 2608.966f, 44.59653f),
            new Vector3(529.4033f, -27.52716f, 69.62944f),

            new Vector3(-572.5817f, -151.5668f, 36.94899f),
            new Vector3(-1119.908f, -858.0895f, 12.52293f),
            new Vector3(855.8659f, -1279.511f, 25.53154f),
            new Vector3(376.8221f, -1613.028f, 28.29195f),

            new Vector3(374.3582f, 794.3236f, 186.2675f),
            new Vector3(-861.6581f, -2383.331f, 12.94446f),

            new Vector3(-338.2626f, -2781.877f, 4.00024f),
            new Vector3(-1623.156f, -1011.338f, 12.14955f),
            new Vector3(-1303.742f, -1526.607f, 3.37266f),
            new Vector3(2532.259f, -399.902f, 91.99281f)
        };

        /// <summary>
        /// Door points that the player or officers walk to, index-aligned with FootJailEntryPoints.
        /// </summary>
        private static readonly Vector3[] JailDoorPoints = new[]
        {
            new Vector3(468.7164f, -1015.307f, 25.30f),
            new Vector3(-452.1837f, 6006.345f, 30.84094f),
            new Vector3(1854.229f, 3701.399f, 33.26711f),
            new Vector3(-2345.435f, 3232.68f, 33.74295f),

            new Vector3(1846.557f, 2585.83f, 44.672f),
            new Vector3(535.3969f, -21.9297f, 69.6294f),

            new Vector3(-561.9522f, -131.1629f, 37.43738f),
            new Vector3(-1113.081f, -848.7778f, 12.44302f),
            new Vector3(849.9171f, -1284.369f, 27.00472f),
            new Vector3(369.9907f, -1608.028f, 28.29195f),

            new Vector3(387.0162f, 792.3179f, 186.6936f),
            new Vector3(-863.5258f, -2388.876f, 13.02799f),

            new Vector3(-331.0059f, -2778.894f, 4.145102f),
            new Vector3(-1631.929f, -1015.364f, 12.12453f),
            new Vector3(-1319.3f, -1529.483f, 3.416914f),
            new Vector3(2520.657f, -415.1845f, 93.1239f)
        };

        /// <summary>
        /// True when the player's current interior equals the cell interior resolved in Initialize.
        /// </summary>
        private static bool IsInJailInterior =>
            NativeFunctions.GetInteriorFromEntity(Helper.MainPlayer) == _interiorId;

        /// <summary>
        /// Must run before the other members are used, since it sets _interiorId and _jailDoor
        /// before starting the Process fiber.
        /// </summary>
        internal static void Initialize()
        {
            Logger.LogDebug("Initialized: PoliceStationController.");

            _interiorId = NativeFunctions.GetInteriorAtCoords((Vector3)JailInteriorCoords);
            _jailDoor = (new WorldDoor(DefaultJailDoorModel, LeftDoorCoords),
                new WorldDoor(DefaultJailDoorModel, RightDoorCoords));

            // The fiber ends once EntryPoint.IsOnDuty becomes false or an exception escapes the
            // loop.
            GameFiber.StartNew(Process, "PoliceStationController.Process");
        }

        /// <summary>
        /// Removes blips and the marker and unlocks the cell doors.
        /// </summary>
        internal static void Clear()
        {
            HideVisibleJails();
            ClosestJailEntryMarker?.Delete();
            SetJailDoorState(false);

            Logger.LogDebug("PoliceStationController: Cleared.");
        }

        /// <summary>
        /// Per-tick state machine. It hides everything when it is not needed, then updates the
        /// blips and marker. Nearer the entry it shows the help prompt, and finally it opens the
        /// menu.
        /// </summary>
        private static void Process()
        {
            try
            {

                while (EntryPoint.IsOnDuty)
                {
                    // Yields at the top so every continue still hands control back to the game for
                    // one frame.
                    GameFiber.Yield();

                    // While inside the cell, during a drop-off, or while paused, all entry UI is
                    // hidden. The early continue skips the hide work when nothing is shown.
                    if (IsInJailInterior || _isEnteringJail || Game.IsPaused)
                    {
                        if (!_vehicleEntriesVisible && !_footEntriesVisible) continue;
                        HideVisibleJails();

                        ClosestJailEntryMarker.Delete();

                        // During a drop-off the fiber doing the drop-off owns the keybind
                        // override, so it is left untouched here.
                        if (!_isEnteringJail) PedGrabTask.IsKeybindInputOverriden = false;

                        continue;
                    }

                    var arrestedPedIsNearby = false;

                    if (PedStopController.StoppedPeds.Count != 0)
                    {
                        // && binds tighter than ||. A suspect therefore counts when arrested and
                        // either in the player's current vehicle (only checked when the player has
                        // a vehicle) or the target of the player's grab.
                        arrestedPedIsNearby = PedStopController.StoppedPeds.Any(stoppedPed => stoppedPed.Value.IsArrested
                            && (Helper.CurrentPlayerVehicle.Exists() && stoppedPed.Key.CurrentVehicle == Helper.MainPlayer.CurrentVehicle ||
                                PedGrabTask.PlayerInstance?.Target == stoppedPed.Key));
                    }

                    if (!arrestedPedIsNearby)
                    {
                        // With no suspect to deliver, the UI is torn down once and then skipped on
                        // later ticks.
                        if (!_vehicleEntriesVisible && !_footEntriesVisible) continue;

                        PedGrabTask.IsKeybindInputOverriden = false;

                        HideVisibleJails();
                        ClosestJailEntryMarker.Delete();

                        continue;
                    }

                    if (!_markClosestStationNotif)
                    {
                        BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.Jails}",
                            PRSettingsHolder.LSettings.JailsDescription, false);
                        _markClosestStationNotif = true;
                    }

                    var inVehicle = Helper.CurrentPlayerVehicle.Exists();
                    // The distance is a 2D distance returned through the out parameter. Vehicle
                    // entries are searched while driving and foot entries otherwise.
                    var closestJailEntry = inVehicle
                        ? VehicleJailEntryPoints.GetByShortestDistance2DTo(Helper.MainPlayer, out var distance)
                        : FootJailEntryPoints.GetByShortestDistance2DTo(Helper.MainPlayer, out distance);

                    // In a vehicle, the matching foot entry is found by shared index. On foot, the
                    // closest entry already is the foot entry.
                    var correspondingFootEntry = inVehicle
                        ? GetFootJailEntry(closestJailEntry)
                        : closestJailEntry;

                    ClosestJailEntryMarker.Position = closestJailEntry;

                    ClosestJailEntryMarker.Scale = inVehicle
                        ? VehicleEntryMarkerScale
                        : FootEntryMarkerScale;

                    // Blip sets are rebuilt only when the player switches between vehicle and
                    // foot; otherwise the existing blips stay.
                    if (inVehicle && !_vehicleEntriesVisible)
                    {
                        HideVisibleJails();
                        ShowVehicleJailEntries();
                    }
                    else if (!inVehicle && !_footEntriesVisible)
                    {
                        HideVisibleJails();
                        ShowFootJailEntries();
                    }

                    // The D0 key sets a waypoint at the closest entry and turns on the route in
                    // the waypoint blip's own colour. This works at any distance.
                    if (Game.IsKeyDown(System.Windows.Forms.Keys.D0))
                    {
                        NativeFunctions.SetNewWaypoint(closestJailEntry.ToVector2());

                        var waypointBlip = World.GetWaypointBlip();
                        waypointBlip.EnableRoute(waypointBlip.Color);
                    }

                    // Beyond 120 units the marker is hidden and the override is released, but the
                    // blips stay visible.
                    if (distance > 120f)
                    {
                        ClosestJailEntryMarker.Delete();
                        PedGrabTask.IsKeybindInputOverriden = false;

                        continue;
                    }

                    ClosestJailEntryMarker.Draw();

                    // The menu is offered only within 1.5 units and while the player is nearly
                    // still (speed at most 0.2).
                    if (distance > 1.5f || Helper.MainPlayer.Speed > 0.2f)
                    {
                        PedGrabTask.IsKeybindInputOverriden = false;

                        continue;
                    }

                    // While a grab is active, the keybind override is claimed here. Every earlier
                    // branch in this loop clears it again.
                    if (PedGrabTask.PlayerInstance != null)
                    {
                        PedGrabTask.IsKeybindInputOverriden = true;
                    }

                    // The help text is re-shown every tick for 50 ms until the menu is visible or
                    // the open key is pressed.
                    if (!PoliceStationMenu.Menu.Visible &&
                        !PRSettingsHolder.ISettings.IsOpenMenuPressed())
                    {
                        Game.DisplayHelp(string.Format(PRSettingsHolder.LSettings.DropOffSuspect,
                            PRSettingsHolder.ISettings.GetOpenMenuString()), 50);

                        continue;
                    }

                    // On foot, arrestedPedIsNearby can only have been true through the grab
                    // clause, so PlayerInstance is set in the else branch.
                    if (inVehicle)
                    {
                        PoliceStationMenu.Instance.Open(GetArrestedSuspectsInVehicle(), closestJailEntry,
                            correspondingFootEntry);
                    }
                    else
                    {
                        PoliceStationMenu.Instance.Open(
                            PedStopController.AsStoppedPed(PedGrabTask.PlayerInstance.Target), closestJailEntry,
                            correspondingFootEntry);
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // Logging ends the fiber; Process is not restarted here.
                Logger.LogException(ex, "PoliceStationController.cs: Process");
                BasicUI.DisplayErrorNotification();
            }
        }

        /// <summary>
        /// Runs on its own fiber and sets _isEnteringJail until its finally block. A Zero
        /// footEntryPos means the player returns to where they started rather than to a door point.
        /// </summary>
        internal static void TeleportToJail(List<StoppedPed> suspects, Vector3 footEntryPos, bool isGrabbed = false)
        {
            GameFiber.StartNew(delegate
            {
                _isEnteringJail = true;
                PositionMarker insideLeavePointMarker = null;

                try
                {
                    if (isGrabbed) PedGrabTask.IsKeybindInputOverriden = true;

                    // A non-zero entry maps to its station's door point by index.
                    var playerTargetPos = footEntryPos == Vector3.Zero
                        ? Helper.MainPlayer.Position
                        : GetJailDoorPosition(footEntryPos);

                    var walkedToDoor = false;

                    // On foot, the player starts walking to the door point. FadeScreenOut then
                    // blocks for the fade plus 500 ms before the walk is cleared.
                    if (Helper.MainPlayer.CurrentVehicle == null)
                    {
                        Helper.MainPlayer.Tasks.FollowNavigationMeshToPosition(playerTargetPos,
                            Helper.MainPlayer.Heading, 0.5f);
                        walkedToDoor = true;
                    }

                    FadeScreenOut();

                    // Ensure that the player's running task doesn't persist through the fade.
                    if (walkedToDoor)
                    {
                        Helper.MainPlayer.Tasks.Clear();
                    }

                    // The player is warped out, waiting up to 500 ms. With no entry position, the
                    // return point becomes where the player stands after exiting.
                    if (Helper.MainPlayer.CurrentVehicle != null)
                    {
                        Helper.MainPlayer.Tasks.LeaveVehicle(LeaveVehicleFlags.WarpOut).WaitForCompletion(500);
                        if (footEntryPos == Vector3.Zero) playerTargetPos = Helper.MainPlayer.Position;

                        foreach (var suspect in suspects)
                        {
                            suspect.Ped.Tasks.LeaveVehicle(LeaveVehicleFlags.WarpOut);
                        }
                    }

                    // A grabbed drop-off uses suspects[0] only. The old grab is stopped before
                    // teleporting, and a new one is started inside so the suspect stays held.
                    if (isGrabbed)
                    {
                        var suspect = suspects[0];

                        PedGrabTask.PlayerInstance.Stop();
                        Helper.MainPlayer.Position = (Vector3)JailInteriorCoords;
                        Helper.MainPlayer.Heading = JailInteriorCoords.Heading;

                        // Each suspect is placed at a random spot about 1 unit around the player
                        // and given the cell heading.
                        suspect.Ped.Position = Helper.MainPlayer.Position.Around2D(1f);
                        suspect.Ped.Heading = JailInteriorCoords.Heading;

                        PedGrabTask.PlayerInstance = new PedGrabTask(Helper.MainPlayer, suspect);
                        PedGrabTask.PlayerInstance.Start();
                    }
                    else
                    {
                        Helper.MainPlayer.Position = (Vector3)JailInteriorCoords;
                        Helper.MainPlayer.Heading = JailInteriorCoords.Heading;

                        foreach (var suspect in suspects)
                        {
                            suspect.Ped.Position = Helper.MainPlayer.Position.Around2D(1f);
                            suspect.Ped.Heading = JailInteriorCoords.Heading;
                        }
                    }

                    // Locks the cell doors while the player is inside; the finally block unlocks
                    // them.
                    SetJailDoorState(true);

                    insideLeavePointMarker = PositionMarker.Cylinder(LeaveJailCoords, Color.Yellow);
                    insideLeavePointMarker.Draw();

                    if (isGrabbed)
                    {
                        PedGrabTask.IsKeybindInputOverriden = false;
                    }

                    FadeScreenIn(true);

                    BasicUI.DisplayHelpMessage(
                        string.Format(PRSettingsHolder.LSettings.LeaveJail, PRSettingsHolder.ISettings.GetOpenMenuString()));

                    // Waits until the player uses the leave point, leaves the interior some other
                    // way, becomes unavailable, or goes off duty.
                    while (EntryPoint.IsOnDuty && (Helper.MainPlayer.IsAvailable() && IsInJailInterior))
                    {
                        // Leaving requires being within 1.5 units of LeaveJailCoords (2.25
                        // squared) while pressing the open-menu key.
                        if (Helper.MainPlayer.DistanceSquared(LeaveJailCoords) < LeaveJailDistSq &&
                            PRSettingsHolder.ISettings.IsOpenMenuPressed())
                        {
                            FadeScreenOut();

                            // Stops the grab only if it holds one of these suspects, so the grab
                            // task is not left running on a suspect about to be deleted.
                            if (suspects.Any(s => PedGrabTask.PlayerInstance?.Target == (Ped)s))
                            {
                                PedGrabTask.PlayerInstance.Stop();
                                PedGrabTask.PlayerInstance = null;
                            }

                            Helper.MainPlayer.SetPositionWithSnap(playerTargetPos);

                            // Each suspect is released on its own fiber, so the 200 ms wait before
                            // deletion does not hold up the fade-in.
                            foreach (var suspect in suspects)
                            {
                                // Since this can also remove them from arrest effects.
                                GameFiber.StartNew(delegate
                                {
                                    PedStopController.ReleaseStoppedPed(suspect, true);

                                    GameFiber.Wait(200);

                                    if (!suspect.Ped.Exists()) return;

                                    suspect.Ped.Delete();
                                });
                            }

                            FadeScreenIn(false);

                            break;
                        }

                        GameFiber.Yield();
                    }
                }
                catch (ThreadAbortException)
                {
                    // Makes the screen visible if the fiber is aborted while it is faded out.
                    if (Game.IsScreenFadedOut)
                        Game.FadeScreenIn(0);
                }
                catch (Exception ex)
                {
                    if (Game.IsScreenFadedOut)
                        Game.FadeScreenIn(0);

                    Logger.LogException(ex, "PoliceStationController.cs: TeleportToJail");
                    BasicUI.DisplayErrorNotification();
                }
                finally
                {
                    // Runs on every exit path, so Process resumes and the doors unlock even after
                    // an error.
                    _isEnteringJail = false;

                    insideLeavePointMarker?.Delete();
                    PedGrabTask.IsKeybindInputOverriden = false;

                    SetJailDoorState(false);
                }
            }, "PoliceStationController.TeleportToJail");
        }

        /// <summary>
        /// Shows officers taking the suspects away instead of teleporting the player.
        /// stationOfficers, grabTasks and suspects are all read by the same index i.
        /// </summary>
        internal static void PassSuspectsToStationOfficers(List<StoppedPed> suspects, Vector3 footEntryPos, bool isGrabbed = false)
        {
            GameFiber.StartNew(delegate
            {
                _isEnteringJail = true;

                // Player controls stay disabled for as long as _isEnteringJail is true, which ends
                // in the finally block.
                GameFiber.ExecuteNewWhile(Helper.DisableDefaultPlayerControls, () => _isEnteringJail);

                try
                {
                    // Holds the player in place: standing still on foot, or a 20000 ms wait
                    // manoeuvre in a vehicle.
                    if (!Helper.CurrentPlayerVehicle.Exists()) Helper.MainPlayer.Tasks.StandStill();
                    else Helper.MainPlayer.Tasks.PerformDrivingManeuver(Helper.CurrentPlayerVehicle, VehicleManeuver.Wait, 20000);

                    if (isGrabbed)
                    {
                        PedGrabTask.IsKeybindInputOverriden = true;
                    }

                    FadeScreenOut();

                    if (Helper.CurrentPlayerVehicle.Exists())
                    {
                        foreach (var suspect in suspects)
                        {
                            suspect.Ped.Tasks.LeaveVehicle(LeaveVehicleFlags.WarpOut);
                        }
                    }

                    // Officer models and the vehicle reference come from the "PoliceTransport"
                    // backup variation near the player.
                    var backupVehicle =
                        BackupDefinitions.GetLocalBackupVariation("PoliceTransport", Helper.MainPlayer.Position, out _);

                    var stationOfficers = new List<BasePolicePed>();

                    if (!Helper.CurrentPlayerVehicle.Exists())
                    {
                        foreach (var suspect in suspects)
                        {
                            // On foot, each officer spawns about 0.5 units around its suspect and
                            // with the suspect's heading.
                            var officerLocation = new Location(suspect.Ped.Position.Around2D(0.5f), suspect.Ped.Heading);

                            var officer = new BasePolicePed(backupVehicle.RandomPed(true).Spawn(officerLocation),
                                null, backupVehicle, ECombatAIType.Patrol);

                            stationOfficers.Add(officer);

                            NativeFunctions.TaskTurnToFaceEntity(officer.Entity, suspect, 1500);
                        }
                    }
                    else
                    {
                        foreach (var suspect in suspects)
                        {
                            bool isSuspectLeftSideOfVeh =
                                Helper.CurrentPlayerVehicle.GetEntitySideOfVehicle(suspect.Ped) ==
                                Occupant.ESideOfVehicle.LeftSide;

                            // The officer spawns on the suspect's side of the vehicle. For
                            // example, a 2.0-wide vehicle gives an offset of -1.74 for a left-side
                            // suspect and 1.74 for a right-side one.
                            var spawnPointOnSameSide = Helper.CurrentPlayerVehicle.Width *
                                                       (isSuspectLeftSideOfVeh ? -0.87f : 0.87f);

                            var officerLocation = new Location(
                                Helper.CurrentPlayerVehicle.GetOffsetPositionRight(spawnPointOnSameSide),
                                suspect.Ped.Heading);

                            var officer = new BasePolicePed(backupVehicle.RandomPed(true).Spawn(officerLocation),
                                null, backupVehicle, ECombatAIType.Patrol);

                            stationOfficers.Add(officer);

                            NativeFunctions.TaskTurnToFaceEntity(officer.Entity, suspect, 1500);
                        }
                    }

                    // One extra second behind the black screen lets the spawned officers settle
                    // before fading in.
                    GameFiber.Wait(1000);

                    FadeScreenIn(true);

                    // Releases the player's grab so the officer's grab can take the suspect.
                    if (isGrabbed)
                    {
                        PedGrabTask.PlayerInstance.Stop();
                        Helper.MainPlayer.Tasks.StandStill();
                    }
                    else if (Helper.CurrentPlayerVehicle.Exists())
                    {
                        Helper.MainPlayer.Tasks.PerformDrivingManeuver(Helper.CurrentPlayerVehicle,
                            VehicleManeuver.Wait, 20000);
                    }

                    // Filled by the child fibers, each about one second after it starts. The
                    // staggered 300–750 ms waits plus the later 2000 ms wait let every child add
                    // its task before grabTasks is read.
                    var grabTasks = new List<PedGrabTask>();
                    // Zero if footEntryPos matches no foot entry.
                    var doorPosition = GetJailDoorPosition(footEntryPos);

                    for (var i = 0; i < suspects.Count; i++)
                    {
                        Ped suspect = suspects[i];
                        Ped officer = stationOfficers[i];

                        GameFiber.Wait(Helper.Rndm.Next(300, 750));
                        // Turns the suspect away from its officer before the officer's grab starts
                        // in the child fiber.
                        SimplePedTasks.FaceAwayFromPed(suspect, officer);

                        GameFiber.StartNew(delegate
                        {
                            GameFiber.Wait(1000);

                            var grabTask = new PedGrabTask(officer, suspect);
                            grabTask.Start();
                            grabTasks.Add(grabTask);

                            GameFiber.Wait(1000);

                            // After a further second, the officer walks the grabbed suspect toward
                            // the station door.
                            officer.Tasks.FollowNavigationMeshToPosition(doorPosition,
                                officer.Heading, 0.5f);
                        });
                    }

                    GameFiber.Wait(2000);
                    FadeScreenOut();

                    // Behind the black screen, each grab is stopped and each officer dismissed and
                    // deleted. The suspects are released and deleted on separate fibers.
                    for (var i = 0; i < suspects.Count; i++)
                    {
                        var grabTask = grabTasks[i];
                        grabTask.Stop();

                        var officer = stationOfficers[i];

                        officer.Dismiss(true);
                        officer.Entity.Delete();

                        var suspect = suspects[i];

                        GameFiber.StartNew(delegate
                        {
                            // Since this can also remove them from arrest effects.
                            PedStopController.ReleaseStoppedPed(suspect, true);

                            GameFiber.Wait(200);

                            if (!suspect.Ped.Exists()) return;

                            suspect.Ped.Delete();
                        });
                    }

                    GameFiber.Wait(1000);
                    FadeScreenIn(false);
                }
                catch (ThreadAbortException)
                {
                    if (Game.IsScreenFadedOut)
                        Game.FadeScreenIn(0);
                }
                catch (Exception ex)
                {
                    if (Game.IsScreenFadedOut)
                        Game.FadeScreenIn(0);

                    Logger.LogException(ex, "PoliceStationController.cs: PassSuspectsToStationOfficers");
                    BasicUI.DisplayErrorNotification();
                }
                finally
                {
                    // Clearing tasks ends any 20 s wait manoeuvre. Resetting the flag also stops
                    // the control-disabling fiber and lets Process resume.
                    Helper.MainPlayer.Tasks.Clear();
                    _isEnteringJail = false;
                    PedGrabTask.IsKeybindInputOverriden = false;
                }
            }, "PoliceStationController.PassSuspectsToStationOfficers");
        }

        /// <summary>
        /// Blocks for the 1000 ms fade and then waits another 500 ms, so later steps happen on a
        /// black screen.
        /// </summary>
        private static void FadeScreenOut()
        {
            Game.FadeScreenOut(1000, true);
            GameFiber.Wait(500);
        }

        /// <summary>
        /// With wait false, it starts a 1500 ms fade-in and returns immediately. With wait true, it
        /// blocks for a 1000 ms fade and then waits 500 ms.
        /// </summary>
        private static void FadeScreenIn(bool wait)
        {
            if (!wait)
            {
                Game.FadeScreenIn(1500);
                return;
            }

            Game.FadeScreenIn(1000, true);
            GameFiber.Wait(500);
        }

        /// <summary>
        /// Applies the lock state to both cell doors with a 0f first argument; doors not yet built
        /// are skipped by ?..
        /// </summary>
        private static void SetJailDoorState(bool locked)
        {
            _jailDoor.Item1?.SetState(0f, locked);
            _jailDoor.Item2?.SetState(0f, locked);

            // Required to have the doors get unlocked outside of bounds.
            _jailDoor.Item1?.SetLockedUnstreamed(locked);
            _jailDoor.Item2?.SetLockedUnstreamed(locked);
        }

        /// <summary>
        /// Adds one blip per foot entry (AssaultEnemy sprite, scale 0.85) and marks foot entries as
        /// visible.
        /// </summary>
        private static void ShowFootJailEntries()
        {
            _footEntriesVisible = true;

            foreach (var spawnPoint in FootJailEntryPoints)
            {
                JailBlips.Add(new Blip(spawnPoint)
                {
                    Sprite = BlipSprite.AssaultEnemy,
                    Scale = 0.85f
                });
            }
        }

        /// <summary>
        /// Same as ShowFootJailEntries, but for vehicle entries.
        /// </summary>
        private static void ShowVehicleJailEntries()
        {
            _vehicleEntriesVisible = true;

            foreach (var spawnPoint in VehicleJailEntryPoints)
            {
                JailBlips.Add(new Blip(spawnPoint)
                {
                    Sprite = BlipSprite.AssaultEnemy,
                    Scale = 0.85f
                });
            }
        }

        /// <summary>
        /// Resets both visibility flags, deletes blips that still exist, and empties the list so
        /// the next Show starts fresh.
        /// </summary>
        private static void HideVisibleJails()
        {
            _footEntriesVisible = false;
            _vehicleEntriesVisible = false;

            foreach (var jailBlip in JailBlips)
            {
                if (jailBlip.Exists())
                    jailBlip.Delete();
            }

            JailBlips.Clear();
        }

        /// <summary>
        /// Collects the arrested occupants of the player's current vehicle. It is called only from
        /// Process's in-vehicle branch, where that vehicle exists.
        /// </summary>
        private static List<StoppedPed> GetArrestedSuspectsInVehicle()
        {
            var caughtSuspects = new List<StoppedPed>();
            var occupants = Helper.MainPlayer.CurrentVehicle.Occupants;

            foreach (var ped in occupants)
            {
                var suspect = PedStopController.AsStoppedPed(ped);

                if (suspect is { IsArrested: true })
                {
                    caughtSuspects.Add(suspect);
                }
            }

            return caughtSuspects;
        }

        /// <summary>
        /// Maps an entry through the shared index. For example, VehicleJailEntryPoints[1] returns
        /// FootJailEntryPoints[1] at (-456.0433, 6008.781, 30.49011). It returns Zero if there is
        /// no exact match.
        /// </summary>
        private static Vector3 GetFootJailEntry(Vector3 vehicleJailEntry)
        {
            for (int i = 0; i < VehicleJailEntryPoints.Length; i++)
            {
                if (VehicleJailEntryPoints[i] == vehicleJailEntry)
                {
                    return FootJailEntryPoints[i];
                }
            }

            return Vector3.Zero;
        }

        /// <summary>
        /// Maps a foot entry to its door by shared index. For example, FootJailEntryPoints[0]
        /// returns JailDoorPoints[0] at (468.7164, -1015.307, 25.30). It returns Zero if there is
        /// no exact match.
        /// </summary>
        private static Vector3 GetJailDoorPosition(Vector3 footJailEntry)
        {
            for (int i = 0; i < FootJailEntryPoints.Length; i++)
            {
                if (FootJailEntryPoints[i] == footJailEntry)
                {
                    return JailDoorPoints[i];
                }
            }

            return Vector3.Zero;
        }
    }
}
