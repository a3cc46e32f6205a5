/*
 * Wraps ped tasking: starting animations the ped keeps, setting KeepTasks across groups, clearing
 * all tasks or leaving a scenario before clearing, entering a vehicle with fixed flags, and
 * detecting a ped lying on the ground during arrest. ClearTasksWithScenarioExit blocks its game
 * fiber while waiting, so it must be called from one.
 */
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine.Natives;
using Rage;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal static class TaskExtensions
    {
        #region Constants
        /// <summary>
        /// These combined enter-vehicle flags are shared by both TaskEnterVehicleSafe overloads.
        /// </summary>
        private const EnterVehicleFlags EnterVehicleFlags = Rage.EnterVehicleFlags.WarpIn | Rage.EnterVehicleFlags.WarpToSeat | Rage.EnterVehicleFlags.BlockCloserDoor;
        /// <summary>
        /// Playing any of these animations from LayingOnGroundAnimDict counts as lying on the
        /// ground in IsPedSurrenderingOnGround.
        /// </summary>
        private static readonly string[] LayingOnGroundAnimNames = new[]
        {
            "end_loop_m1",
            "end_loop_m2",
            "end_loop_m3",
            "end_loop_m4"
        };
        private const string LayingOnGroundAnimDict = "missheistpaletoscore2mcs_2_pt1";
        #endregion

        #region Animation
        internal static AnimationTask TaskPlayAnim(this Ped ped, AnimationDictionary animDict, string animName, float blendInSpeed, AnimationFlags animFlags)
        {
            var task = ped.Tasks.PlayAnimation(animDict, animName, blendInSpeed, animFlags);
            // Each TaskPlayAnim overload sets KeepTasks only after the task has started.
            ped.KeepTasks = true;

            return task;
        }

        internal static AnimationTask TaskPlayAnim(this Ped ped, AnimationDictionary animDict, string animName, float startSpeed = 8f, float blendOutSpeed = -8f, AnimationFlags flags = AnimationFlags.None, float startPosition = 0.0f)
        {
            // Forwards -1 as the timeout and reorders the optional values into PlayAnimation's
            // parameter order.
            var task = ped.Tasks.PlayAnimation(animDict, animName, -1, startSpeed, blendOutSpeed, startPosition, flags);
            ped.KeepTasks = true;

            return task;
        }

        internal static AnimationTask TaskPlayAnim(this Ped ped, AnimationDictionary animDict, string animName, int timeout, float blendInSpeed, float blendOutSpeed, float startPosition, AnimationFlags flags)
        {
            var task = ped.Tasks.PlayAnimation(animDict, animName, timeout, blendInSpeed, blendOutSpeed, startPosition, flags);
            ped.KeepTasks = true;

            return task;
        }
        #endregion

        internal static void KeepTasks(this Ped[] peds, bool state = true) => KeepTasksCore(peds, state);

        internal static void KeepTasks(this List<Ped> peds, bool state = true) => KeepTasksCore(peds, state);

        /// <summary>
        /// Sets KeepTasks to the same state on each ped; an empty collection does nothing.
        /// </summary>
        private static void KeepTasksCore(this IList<Ped> peds, bool state = true)
        {
            foreach (var ped in peds)
            {
                ped.KeepTasks = state;
            }
        }

        internal static void ClearAllTasks(this Ped ped)
        {
            // Three separate clears: look-at via native, then primary, then secondary tasks.
            NativeFunctions.TaskClearLookAt(ped);
            ped.Tasks.Clear();
            ped.Tasks.ClearSecondary();
        }

        /// <summary>
        /// Use this when your plugin wants to shotgun (force) the ped out of an
        /// idle anim and be able to then perform another idle anim (or used to
        /// run away).
        /// </summary>
        /// <param name="ped">The ped</param>
        /// <param name="immediateExit">Whether the ped will play a quick idle exit</param>
        internal static void ClearTasksWithScenarioExit(this Ped ped, bool immediateExit = false)
        {
            // A ped that no longer exists is ignored.
            if (!ped.Exists()) { return; }

            // Without a scenario there is no exit to play, so tasks are cleared at once and the
            // method returns without waiting.
            if (!NativeFunctions.IsUsingAnyScenario(ped))
            {
                ped.Tasks.Clear();
                return;
            }

            if (!immediateExit)
            {
                NativeFunctions.SetShouldPlayNormalScenarioExit(ped);
            }
            else
            {
                NativeFunctions.SetShouldPlayImmediateScenarioExit(ped);
            }

            ped.Tasks.Clear();
            // Blocks the calling fiber until the scenario has ended, so on return the ped is out
            // of it.
            GameFiber.WaitUntil(() => !NativeFunctions.IsUsingAnyScenario(ped));
        }

        internal static Task TaskEnterVehicleSafe(this Ped ped, Vehicle vehicle, int timeout, int seatIndex)
            => ped.Tasks.EnterVehicle(vehicle, timeout, seatIndex, EnterVehicleFlags);

        internal static Task TaskEnterVehicleSafe(this Ped ped, Vehicle vehicle, int timeout, int seatIndex, float speed)
            => ped.Tasks.EnterVehicle(vehicle, timeout, seatIndex, speed, EnterVehicleFlags);

        /// <summary>
        /// True only when LSPDFR reports the ped as being arrested and the ped plays any of the
        /// four lying animations. The arrest check short-circuits, so the animation natives run
        /// only for peds being arrested.
        /// </summary>
        internal static bool IsPedSurrenderingOnGround(this Ped ped)
            => Functions.IsPedGettingArrested(ped) && LayingOnGroundAnimNames.Any(a => NativeFunctions.IsEntityPlayingAnim(ped, LayingOnGroundAnimDict, a, 3));
    }
}
