/*
 * Plays and checks officer animations: a vehicle search, a drug test, racking a rifle, handing
 * over a citation, a guarding stance, an investigation scenario and random idles. The search, drug
 * test and citation methods wait with GameFiber, so they block the game fiber that calls them.
 * GetCopIdleAnim maps each idle value to a dictionary and clip, choosing the female or male
 * dictionary for IdleA to IdleC. Both IsPlayingIdleAnimation and PlayIdleAnimation rely on that
 * mapping.
 */
using System;

using Rage;

using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;

namespace PolicingRedefined.Engine.Tasks.Animations;

internal static class PoliceAnimations
{
    private const String GuardingDict = "move_m@intimidation@cop@unarmed";
    private const String GuardingAnim = "idle";

    private const String CopInvestigationScenario = "CODE_HUMAN_POLICE_INVESTIGATE";

    private const String MedicKneelScenario = "CODE_HUMAN_MEDIC_KNEEL";

    private const String IdleEnterMDict = "amb@world_human_cop_idles@male@idle_enter";
    private const String IdleEnterFDict = "amb@world_human_cop_idles@female@idle_enter";
    private const String IdleEnterAnim = "idle_intro";

    private const String IdleMDict = "amb@world_human_cop_idles@male@idle_a";
    private const String IdleFDict = "amb@world_human_cop_idles@female@idle_a";

    private const String IdleSecondaryDict = "anim@amb@nightclub@peds@";
    private const String IdleSecondaryAnim = "rcmme_amanda1_stand_loop_cop";

    private const AnimationFlags TurnOffCollisionFlag = (AnimationFlags)512;

    internal enum ECopIdleAnimation
    {
        None,
        IdleA,
        IdleB,
        IdleC,
        IdleD
    }

    internal static void StartSearchOnVehicle(Ped officer, Vehicle vehicle)
    {
        // Doors are read once here, and the local SetDoorState reuses them for both opening and
        // closing.
        VehicleDoor[] doors = vehicle.GetDoors();

        if (officer.IsPlayer)
        {
            // For the player, an abort listener is started whose callback closes the doors, so an
            // aborted search does not leave them open. It is stopped after the first 1.5 s wait.
            PRTaskController.StartPlayerAbortListener(PRSettingsHolder.LSettings.VehicleSearchInProgress,
                () => SetDoorState(0));
        }

        // The officer walks to the nearest of the four side points, facing from the officer's
        // current position toward the vehicle. The wait gives up after 15 s and the search
        // continues either way.
        officer.Tasks.FollowNavigationMeshToPosition(GetClosestDoorAccess(), MathHelper.ConvertDirectionToHeading(vehicle.Position - officer.Position), 1.0f, 1.5f)
            .WaitForCompletion(15 * 1000);

        SetDoorState(1);
        // The search clip loops for about 3 s in total. The doors are then closed and, after 250
        // ms, Tasks.Clear ends the loop.
        officer.TaskPlayAnim("missexile3", "ex03_dingy_search_case_base_michael",
            1, 1, AnimationFlags.Loop | TurnOffCollisionFlag);

        GameFiber.Wait(1500);

        if (officer.IsPlayer)
        {
            PRTaskController.StopPlayerAbortListener(false);
        }

        GameFiber.Wait(1500);

        if (officer.IsPlayer)
        {
            BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.VehicleSearchResult);
        }

        SetDoorState(0);
        GameFiber.Wait(250);
        officer.Tasks.Clear();

        Vector3 GetClosestDoorAccess()
        {
            Vector3[] accessPoints =
            [
                vehicle.LeftPosition, vehicle.RightPosition, vehicle.FrontPosition, vehicle.RearPosition
            ];

            // Picks whichever of the left, right, front and rear points is closest to the officer.
            return accessPoints.GetByShortestDistanceTo(officer);
        }

        void SetDoorState(Int32 state)
        {
            // State 0 closes and state 1 opens every valid door. Other values do nothing.
            foreach (VehicleDoor door in doors)
            {
                if (!door.IsValid()) continue;
                switch (state)
                {
                    case 0:
                        door.Close(false);
                        break;
                    case 1:
                        door.Open(false);
                        break;
                }
            }
        }
    }

    internal static void PerformDrugTest(Ped ped, Int32 duration = 5000)
    {
        // The clip loops on the upper body until the wait ends, and then Tasks.Clear stops it. The
        // default wait is 5000 ms.
        ped.TaskPlayAnim("anim@amb@business@weed@weed_inspecting_lo_med_hi@", "weed_crouch_checkingleaves_idle_01_inspector", 2,2,
            AnimationFlags.Loop | AnimationFlags.UpperBodyOnly);
        GameFiber.Wait(duration);
        ped.Tasks.Clear();
    }

    internal static void RackAR(Ped ped)
    {
        // The dictionary is loaded first, with 5000 as the limit, before the scripted animation
        // data that names it is built.
        GeneralAnimations.LoadDictionary("anim@amb@range@assemble_guns@", 5000);

        AnimationData animData = AnimationData.Create(PlaybackType.SingleAnim, AnimationFilter.Upperbody_from_Spine3,
            0.125f, 0.125f, 3250);
        animData.Anim0 = "expel_cartridge_01_amy_skater_01";
        animData.Dictionary0 = "anim@amb@range@assemble_guns@";
        animData.Phase0 = 0.0f;
        animData.Rate0 = 1.5f;
        animData.Weight0 = 1.0f;
        NativeFunctions.TaskScriptedAnimation(ped, animData, 0.125f, 0.125f);
    }

    internal static void GiveCitationAnimation(Ped officer)
    {
        Prop prop = Prop.Citation();

        // The prop is attached to the right hand using the offset and rotation from settings.
        NativeFunctions.AttachEntityToEntity(prop.PropObject, officer, officer.GetBoneIndex(PedBoneId.RightPhHand),
            PRSettingsHolder.PSettings.CitationOffset, PRSettingsHolder.PSettings.CitationRotation,false);
        AnimationTask task = officer.TaskPlayAnim("mp_common", "givetake1_a");

        // The prop is deleted once the clip ends or its CurrentTime passes 1.6, or after at most
        // 10 s.
        GameFiber.WaitUntil(() => !task.IsActive || task.CurrentTime >= 1.6f, 10 * 1000);
        prop.Delete();
    }

    internal static Boolean IsPlayingGuardingAnimation(Ped officer)
        => NativeFunctions.IsEntityPlayingAnim(officer, GuardingDict, GuardingAnim, 3);

    /// <summary>
    /// Extension method that layers the loop as an upper-body secondary task.
    /// </summary>
    internal static void PlayGuardingAnimation(this Ped officer)
        => officer.TaskPlayAnim(GuardingDict, GuardingAnim, 1, AnimationFlags.Loop | AnimationFlags.SecondaryTask |
            AnimationFlags.UpperBodyOnly);

    /// <summary>
    /// True for either of the two scenarios that PlayInvestigationAnimation can pick.
    /// </summary>
    internal static Boolean IsPlayingInvestigationAnimation(Ped officer) =>
        NativeFunctions.IsPedUsingScenario(officer, CopInvestigationScenario)
        || NativeFunctions.IsPedUsingScenario(officer, MedicKneelScenario);

    internal static void PlayInvestigationAnimation(Ped officer)
    {
        String scenario = Helper.GetRandomChance(50) ? CopInvestigationScenario : MedicKneelScenario;

        // The last argument is true only for the kneel scenario.
        NativeFunctions.TaskStartScenarioInPlace(officer, scenario, 0, scenario != CopInvestigationScenario);
    }

    internal static Boolean IsPlayingIdleAnimation(Ped officer, ECopIdleAnimation anim)
    {
        String introAnimDic = officer.IsFemale ? IdleEnterFDict : IdleEnterMDict;
        // The intro clip counts as playing whatever value anim holds, because IdleA to IdleC begin
        // with it.
        if (NativeFunctions.IsEntityPlayingAnim(officer, introAnimDic, IdleEnterAnim, 3)) return true;

        return GetCopIdleAnim(anim, officer.IsFemale, out String animDict, out String animName) &&
            NativeFunctions.IsEntityPlayingAnim(officer, animDict,animName, 3);
    }

    internal static void PlayIdleAnimation(Ped officer, out ECopIdleAnimation randomAnim)
    {
        // The chosen value is handed out so the caller can later pass it to
        // IsPlayingIdleAnimation.
        randomAnim = EnumHelper.Random(ECopIdleAnimation.None);
        PlayIdleAnimation(officer, randomAnim);
    }

    internal static void PlayIdleAnimation(this Ped officer, ECopIdleAnimation anim)
    {
        if (!GetCopIdleAnim(anim, officer.IsFemale, out String animDict, out String animName)) return;

        switch (anim)
        {
            case ECopIdleAnimation.IdleA:
            case ECopIdleAnimation.IdleB:
            case ECopIdleAnimation.IdleC:
                // IdleA to IdleC play the intro and then the loop on a new fiber, so the caller is
                // not blocked. The loop is skipped if the officer becomes unavailable before it
                // starts.
                GameFiber.StartNew(() =>
                {
                    String introAnimDict = officer.IsFemale ? IdleEnterFDict : IdleEnterMDict;
                    AnimationTask enterAnimTask = officer.TaskPlayAnim(introAnimDict, IdleEnterAnim, 4.0f, AnimationFlags.None);

                    // The wait ends when the intro stops or reaches 90%, so the loop takes over
                    // just before the intro ends.
                    GameFiber.WaitUntil(() => !officer.IsAvailable() || !enterAnimTask.IsActive ||
                        enterAnimTask.CurrentTimeRatio >= 0.9f);

                    if (!officer.IsAvailable()) return;
                    officer.TaskPlayAnim(animDict, animName, 8.0f,1.0f, AnimationFlags.Loop);
                });
                break;
            case ECopIdleAnimation.IdleD:
                // IdleD loops straight away with no intro.
                officer.TaskPlayAnim(animDict, animName, 1.0f,2.0f, AnimationFlags.Loop);
                break;
            case ECopIdleAnimation.None:
            default:
                return;
        }
    }

    private static Boolean GetCopIdleAnim(ECopIdleAnimation anim, Boolean isFemale,
        out String animDict, out String animName)
    {
        switch (anim)
        {
            case ECopIdleAnimation.IdleA:
                animDict = isFemale ? IdleFDict : IdleMDict;
                animName = "idle_a";
                return true;
            case ECopIdleAnimation.IdleB:
                animDict = isFemale ? IdleFDict : IdleMDict;
                animName = "idle_b";
                return true;
            case ECopIdleAnimation.IdleC:
                animDict = isFemale ? IdleFDict : IdleMDict;
                animName = "idle_c";
                return true;
            case ECopIdleAnimation.IdleD:
                animDict = IdleSecondaryDict;
                animName = IdleSecondaryAnim;
                return true;
            case ECopIdleAnimation.None:
            default:
                animDict = null;
                animName = null;
                return false;
        }
    }
}
