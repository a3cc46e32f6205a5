/*
 * Runs an automated felony stop on its own game fiber. It gathers backup, waits for the units to
 * park, then takes each suspect in turn through stepping out, turning with the shirt lifted, hands
 * up, walking backwards and arrest. The arresting officer then moves the suspect behind a police
 * vehicle to kneel. Once every suspect has been handled, an officer clears the suspect car, any
 * pullover is ended and the stop is force-aborted. Each order step returns false once the suspect
 * is no longer available, which skips the rest of that suspect's steps. The two hash sets carry
 * state from one suspect to the next so that later choices skip busy officers and arrested
 * suspects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;
using PolicingRedefined.Backup.Modules.Dispatch;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Interaction.Modules.TrafficControl;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using PolicingRedefined.Settings;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.FelonyStop;

internal sealed class FelonyStopAutomatic : FelonyStopBase
{
    /// <summary>
    /// Compared against squared distance: a suspect walking backwards stops within 3 units of the
    /// patrol vehicle's front, because 3 × 3 = 9.
    /// </summary>
    private const float WalkDistSq = 9f;
    private GameFiber? _process;
    /// <summary>
    /// Officers left guarding a kneeling suspect. The vehicle-clearing choice skips them as long as
    /// any other officer is available.
    /// </summary>
    private readonly HashSet<PolicePed> _grabbingOfficers = [];
    /// <summary>
    /// Suspects handed to an arrest task. When aiming officers are reassigned, these suspects are
    /// not picked as new targets.
    /// </summary>
    private readonly HashSet<Ped> _arrestedPeds = [];

    internal FelonyStopAutomatic(List<Ped> suspects, Vehicle? suspectVehicle) : base(suspects, suspectVehicle)
    {
    }

    internal override void Execute()
    {
        // The fiber is kept in _process so that Abort can stop it mid-sequence. All the waits
        // below run on this fiber, not on the caller.
        _process = GameFiber.StartNew(delegate
        {
            // An aborted fiber surfaces as ThreadAbortException, which is swallowed. Any other
            // exception is logged, reported and ends the stop by force.
            try
            {
                // Prepare registers the active units first. EnsureSupportingUnits then waits for
                // responders, and only after that are units parked.
                Prepare();
                EnsureSupportingUnits();
                AchieveBackupPosition(true);
                foreach (Ped suspect in Suspects)
                {
                    // The conditions short-circuit, so one failed step skips the later steps for
                    // this suspect. arrestingOfficer is only assigned by the walk-backwards step.
                    if (!OrderStepOut(suspect) || !OrderTurnInCircleWithShirtLift(suspect) || !OrderWalkBackwardsWithHandsUp(suspect, out PolicePed arrestingOfficer) || !ArrestSuspect(suspect, arrestingOfficer))
                    {
                        continue;
                    }
                    ReassignAimingOfficers(suspect, arrestingOfficer);
                    MoveArrestedSuspect(suspect, arrestingOfficer);
                    GameFiber.Wait(2000);
                }

                // The vehicle is cleared only if it still exists and is a car.
                if (SuspectVehicle.Exists() && SuspectVehicle.IsCar)
                {
                    float minDist = float.MaxValue;
                    PolicePed officer = null!;
                    // Every available officer who is not guarding aims at the car while the
                    // nearest is chosen. Because of the !(distSq > minDist) test, a tie goes to
                    // the later officer.
                    foreach (PolicePed p in AllOfficers)
                    {
                        if (p.IsAvailable() && !_grabbingOfficers.Contains(p))
                        {
                            p.Entity.Tasks.AimWeaponAt(SuspectVehicle, -1);
                            float distSq = p.DistanceSquared(SuspectVehicle);
                            if (!(distSq > minDist))
                            {
                                minDist = distSq;
                                officer = p;
                            }
                        }
                    }

                    // If no officer qualified, fall back to the nearest available officer of all,
                    // guarding officers included.
                    officer ??= AllOfficers.GetByShortestDistanceTo(SuspectVehicle, (PolicePed o) => o.IsAvailable());
                    if (officer.IsAvailable())
                    {
                        WeaponDescriptor? weaponDescriptor = officer.Entity.Inventory.EquippedWeapon;
                        // With no weapon equipped, there is a 50/50 chance of a handgun or a long
                        // gun. The equipped weapon is read again afterwards because equipping may
                        // still leave none.
                        if (weaponDescriptor == null)
                        {
                            if (Helper.GetRandomChance(50))
                            {
                                officer.EquipHandGun();
                            }
                            else
                            {
                                officer.EquipLongGun();
                            }

                            weaponDescriptor = officer.Entity.Inventory.EquippedWeapon;
                        }

                        if (weaponDescriptor != null)
                        {
                            officer.TaskManager.StartTask(new ClearVehicle(SuspectVehicle, weaponDescriptor.Hash));
                        }
                        else
                        {
                            BasicUI.DisplayNotification("~r~" + PRSettingsHolder.LSettings.FelonyStop + "~s~", PRSettingsHolder.LSettings.FelonyStopAutoNoWeapon);
                        }
                    }
                }

                BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.FelonyStopFinished);
                // An active LSPDFR pullover is ended before the felony stop clears itself.
                if (Functions.GetCurrentPullover() != null)
                {
                    Functions.ForceEndCurrentPullover();
                }

                Abort(force: true);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, "FelonyStopAutoAI.Execute");
                BasicUI.DisplayErrorNotification();
                Abort(force: true);
            }
        });
    }

    /// <summary>
    /// The fiber is stopped only if the base abort went through. Unless forced, the base refuses
    /// while there is no pursuit and a suspect is still available.
    /// </summary>
    internal override bool Abort(bool force)
    {
        if (!base.Abort(force))
        {
            return false;
        }

        _process.AbortSafe();
        return true;
    }

    /// <summary>
    /// When no unit is active, the FelonyStopAutoDispatchUnits setting decides what happens. If it
    /// is zero or less and nothing is responding, the stop aborts. If it is positive and nothing is
    /// responding, that many Code 3 patrols are sent, for example 2 → two dispatches, and the
    /// method waits up to 10 s for one to start responding. Whenever units are responding, it then
    /// waits with no timeout until none are left responding.
    /// </summary>
    private void EnsureSupportingUnits()
    {
        if (DispatchController.ActiveTrafficStopBackup.Count == 0)
        {
            int additionalUnitsRequired = PRSettingsHolder.BSettings.FelonyStopAutoDispatchUnits;
            if (additionalUnitsRequired <= 0)
            {
                if (DispatchController.RespondingTrafficStopBackup.Count == 0)
                {
                    Logger.LogWarn("FelonyStopAutomatic: Initiated with no active or responding units. Aborting.");
                    Abort(force: true);
                    return;
                }
            }
            else if (DispatchController.RespondingTrafficStopBackup.Count == 0)
            {
                // The patrol type depends on whether the player is driving on a highway.
                string callSign = NativeFunctions.GetIsPlayerDrivingOnHighway(Game.LocalPlayer) ? "StatePatrol" : "LocalPatrol";
                for (int i = 0; i < PRSettingsHolder.BSettings.FelonyStopAutoDispatchUnits; i++)
                {
                    DispatchController.DispatchPatrolToTrafficStop(callSign, EBackupResponseCode.Code3);
                }

                GameFiber.WaitUntil(() => DispatchController.RespondingTrafficStopBackup.Count != 0, 10000);
            }
        }

        if (DispatchController.RespondingTrafficStopBackup.Count == 0)
        {
            return;
        }

        BasicUI.DisplayLoadingMessage(PRSettingsHolder.LSettings.FelonyStopResponding);
        GameFiber.WaitWhile(() => DispatchController.RespondingTrafficStopBackup.Count != 0);
    }

    /// <summary>
    /// Shows the order naming the occupant's seat, then has the suspect leave the car with the door
    /// left open. Afterwards the suspect turns toward a point 3 units along the facing direction of
    /// ParkedVehicles[0], which must hold at least one entry here. Every wait is followed by
    /// another availability check.
    /// </summary>
    private bool OrderStepOut(Ped suspect)
    {
        if (!suspect.IsAvailable())
        {
            return false;
        }

        Game.DisplaySubtitle(string.Format(PRSettingsHolder.LSettings.FelonyStopStepOut, GetOccupantName(suspect)));
        GameFiber.Wait(2000);
        if (!suspect.IsAvailable())
        {
            return false;
        }

        suspect.Tasks.LeaveVehicle(LeaveVehicleFlags.LeaveDoorOpen).WaitForCompletion();
        if (!suspect.IsAvailable())
        {
            return false;
        }

        NativeFunctions.TaskTurnToFaceCoord(suspect, suspect.Position + ParkedVehicles[0].PatrolVehicle.ForwardVector * 3f, 1500);
        GameFiber.Wait(2000);
        return suspect.IsAvailable();
    }

    /// <summary>
    /// The tasks are cleared at the end so the following hands-up order starts from a clean task
    /// state.
    /// </summary>
    private bool OrderTurnInCircleWithShirtLift(Ped suspect)
    {
        Game.DisplaySubtitle(PRSettingsHolder.LSettings.FelonyStopTurnAndLiftShirt);
        GameFiber.Wait(2000);
        if (!suspect.IsAvailable())
        {
            return false;
        }

        FelonyStopAnimations.LiftShirt(suspect);
        GameFiber.Wait(2000);
        if (!suspect.IsAvailable())
        {
            return false;
        }

        SimplePedTasks.TurnInCircle(suspect);
        if (!suspect.IsAvailable())
        {
            return false;
        }

        suspect.Tasks.Clear();
        return true;
    }

    /// <summary>
    /// The suspect puts their hands up, then walks backwards toward the nearest existing parked
    /// patrol vehicle. The officer is the nearest available one once the suspect stops, and stays
    /// null if an earlier check fails.
    /// </summary>
    private bool OrderWalkBackwardsWithHandsUp(Ped suspect, out PolicePed officer)
    {
        officer = null!;
        Game.DisplaySubtitle(PRSettingsHolder.LSettings.FelonyStopHandsUp);
        GameFiber.Wait(2000);
        if (!suspect.IsAvailable())
        {
            return false;
        }

        suspect.Tasks.PutHandsUp(-1, null);
        GameFiber.Wait(2000);
        if (!suspect.IsAvailable())
        {
            return false;
        }

        Game.DisplaySubtitle(PRSettingsHolder.LSettings.FelonyStopWalkBackwards);
        GameFiber.Wait(2000);
        if (!suspect.IsAvailable())
        {
            return false;
        }

        FelonyStopAnimations.WalkBwd(suspect);
        Vehicle? vehTarget = ParkedVehicles.Select((FelonyStopParked p) => p.PatrolVehicle).ToArray().GetByShortestDistanceTo(suspect, (Vehicle v) => v.Exists());
        // The wait ends after 25 s, when the suspect or vehicle is gone, or when the suspect is
        // within 3 units of the vehicle's front.
        GameFiber.WaitWhile(() => suspect.IsAvailable() && vehTarget.Exists() && suspect.DistanceSquared(vehTarget.FrontPosition) > WalkDistSq, 25000);
        if (!suspect.IsAvailable())
        {
            return false;
        }

        officer = AllOfficers.GetByShortestDistanceTo(suspect, (PolicePed o) => o.IsAvailable());
        Game.DisplaySubtitle(PRSettingsHolder.LSettings.FelonyStopStop);
        GameFiber.Wait(1000);
        if (!suspect.IsAvailable())
        {
            return false;
        }

        FelonyStopAnimations.HandsUp(suspect, 1000f);
        GameFiber.Wait(1000);
        return suspect.IsAvailable();
    }

    /// <summary>
    /// A substitute officer is picked if the assigned one has become unavailable. The suspect is
    /// recorded as arrested as soon as the task starts, and the result depends only on whether the
    /// suspect is still available.
    /// </summary>
    private bool ArrestSuspect(Ped suspect, PolicePed officer)
    {
        if (!officer.IsAvailable())
        {
            officer = AllOfficers.GetByShortestDistanceTo(suspect, (PolicePed o) => o.IsAvailable());
        }

        officer.TaskManager.StartTask(new ArrestSuspect(suspect, false), true);
        _arrestedPeds.Add(suspect);
        return suspect.IsAvailable();
    }

    /// <summary>
    /// The suspect's entry is removed from BackupPerSuspect. Each other available officer who was
    /// aiming at that suspect moves to the nearest unarrested suspect still available and joins
    /// that suspect's list. If no such suspect remains, the officer aims at the suspect vehicle
    /// instead.
    /// </summary>
    private void ReassignAimingOfficers(Ped suspect, PolicePed arrestingOfficer)
    {
        if (!BackupPerSuspect.TryGetValue(suspect, out List<BackupPed>? aimingOfficers))
        {
            return;
        }

        BackupPerSuspect.Remove(suspect);
        foreach (BackupPed o in aimingOfficers)
        {
            if (!o.IsAvailable() || o == arrestingOfficer)
            {
                continue;
            }

            Ped? ped = Suspects.GetByShortestDistanceTo(o, (Ped s) => s.IsAvailable() && !_arrestedPeds.Contains(s));
            Entity entity = ped;
            if (ped != null)
            {
                // This indexer depends on every suspect still having a key, which the base
                // constructor creates.
                BackupPerSuspect[ped].Add(o);
            }
            else
            {
                entity = SuspectVehicle;
            }

            if (entity.Exists())
            {
                o.Entity.Tasks.AimWeaponAt(entity, -1);
            }
        }

        aimingOfficers.Clear();
    }

    /// <summary>
    /// The officer grabs the suspect, and after 3 s a target vehicle is chosen from the backup
    /// vehicles that still exist. With more than two it takes the second-to-last, for example 4 →
    /// index 2; otherwise it takes the first. With none, it uses the player's current or last
    /// vehicle. The target point is 1.5 units behind that vehicle's rear. If the officer is gone,
    /// the suspect is snapped there instead. The suspect is ped-stopped and kneels, and the officer
    /// is marked as guarding.
    /// </summary>
    private void MoveArrestedSuspect(Ped suspect, PolicePed officer)
    {
        officer.TaskManager.GrabPed(suspect);
        GameFiber.Wait(3000);
        if (!suspect.IsAvailable())
        {
            return;
        }

        Vehicle[] existingVehicles = AllVehicles.Where((Vehicle v) => v.Exists()).ToArray();
        Vehicle vehicle = ((existingVehicles.Length != 0) ? existingVehicles[((existingVehicles.Length > 2) ? (existingVehicles.Length - 2) : 0)] : (Helper.CurrentPlayerVehicle.Exists() ? Helper.CurrentPlayerVehicle : Helper.MainPlayer.LastVehicle))!;
        Vector3 offsetPosition = (vehicle.RearPosition - vehicle.ForwardVector * 1.5f).Around2D(0.5f);
        if (officer.IsAvailable())
        {
            officer.TaskManager.StartTask(new GoToPositionOnFoot(offsetPosition, vehicle.Heading, 1f), true);
            if (officer.IsAvailable())
            {
                officer.TaskManager.Clear();
            }

            if (!suspect.IsAvailable())
            {
                return;
            }
        }
        else
        {
            suspect.SetPositionWithSnap(offsetPosition);
        }

        if (!PedStopController.IsPedStopped(suspect))
        {
            PedStopController.StopPed(suspect);
        }

        PedStopController.AsStoppedPed(suspect).KneelDown();
        if (!officer.IsAvailable())
        {
            return;
        }

        _grabbingOfficers.Add(officer);
        NativeFunctions.TaskTurnToFaceEntity(officer.Entity, suspect, 1500);
        GameFiber.Wait(1600);
        if (officer.IsAvailable())
        {
            PoliceAnimations.PlayGuardingAnimation(officer.Entity);
        }
    }

    /// <summary>
    /// Seat -1 is the driver and seat 0 the front passenger. For other vehicles the number shown is
    /// seat + 2, so seat 1 → "3". In cars, a seat bone name starting with "seat_dside" picks the
    /// driver-side wording; any other name picks the other side.
    /// </summary>
    private static string GetOccupantName(Ped ped)
    {
        if (ped.SeatIndex == -1)
        {
            return PRSettingsHolder.LSettings.Driver;
        }

        if (ped.SeatIndex == 0)
        {
            return PRSettingsHolder.LSettings.FrontPassenger;
        }

        if (!ped.CurrentVehicle.IsCar)
        {
            return string.Format(PRSettingsHolder.LSettings.FelonyStopAnyPassenger, ped.SeatIndex + 2);
        }

        string seatBone = VehicleExtensions.SeatBones[ped.SeatIndex];
        return (!seatBone.StartsWith("seat_dside")) ? PRSettingsHolder.LSettings.FelonyStopFSidePassenger : PRSettingsHolder.LSettings.FelonyStopDSidePassenger;
    }
}
