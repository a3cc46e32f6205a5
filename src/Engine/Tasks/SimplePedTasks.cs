/*
 * Starts common ped tasks: walking a stopped ped to a chosen spot, sitting, kneeling and standing
 * back up, following the player, and turning. Most helpers return the game task they start so
 * callers can poll or wait on it. The entry-animation variants and TurnInCircle block the calling
 * fiber while they run.
 */
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Modules.PedStop;
using Rage;

namespace PolicingRedefined.Engine.Tasks
{
    internal static class SimplePedTasks
    {
        internal static Task GoToPosition(StoppedPed stoppedPed, int timeout = -1, bool fromMenu = true)
        {
            if (CameraHelper.ChoosePosForPed(stoppedPed, out var pos, fromMenu))
            {
                // Walks along the navmesh at speed 1 and ends facing the chosen heading. The
                // default timeout of -1 is passed through unchanged.
                return stoppedPed.Ped.Tasks.FollowNavigationMeshToPosition(pos.Position, pos.Heading, 1f, 1f, timeout);
            }

            // Null means no position was chosen and no task was started, so callers must check for
            // it before waiting.
            return null;
        }

        /// <summary>
        /// Behaves like the overload above but also returns the chosen location, exactly as
        /// ChoosePosForPed set it.
        /// </summary>
        internal static Task GoToPosition(StoppedPed stoppedPed, out Location position,
            int timeout = -1, bool fromMenu = true)
        {
            if (CameraHelper.ChoosePosForPed(stoppedPed, out position, fromMenu))
            {
                return stoppedPed.Ped.Tasks.FollowNavigationMeshToPosition(position.Position, position.Heading, 1f, 1f, timeout);
            }

            return null;
        }

        internal static AnimationTask SitDown(Ped ped, bool playEntryAnim = true)
        {
            if (playEntryAnim)
            {
                AnimationTask anim = ped.TaskPlayAnim(new AnimationDictionary("amb@world_human_picnic@male@enter"), "enter", 2f, AnimationFlags.None);
                // Blocks until the entry clip has played for 3.5 seconds or 6000 ms have passed,
                // then switches to the looping seated idle.
                GameFiber.WaitUntil(() => anim.CurrentTime >= 3.5f, 6000);
            }

            return ped.TaskPlayAnim(new AnimationDictionary("anim@amb@business@bgen@bgen_no_work@"), "sit_phone_phoneputdown_idle_nowork", 2f, 2f, AnimationFlags.Loop);
        }

        internal static AnimationTask StandUpFromSit(Ped ped)
        {
            return ped.TaskPlayAnim(new AnimationDictionary("get_up@sat_on_floor@to_stand"), "getup_0", 8f, AnimationFlags.None);
        }

        internal static AnimationTask KneelDown(Ped ped, bool playEntryAnim = true)
        {
            if (playEntryAnim)
            {
                // Starts the hands-up transition 15% of the way into the clip.
                AnimationTask anim = ped.TaskPlayAnim(new AnimationDictionary("random@arrests"), "idle_2_hands_up", 2f, 8f, AnimationFlags.None, .15f);
                // Waits for 2.5 seconds of the clip, or at most 4000 ms, before the looping kneel
                // idle replaces it.
                GameFiber.WaitUntil(() => anim.CurrentTime >= 2.5f, 4000);
            }

            return ped.TaskPlayAnim(new AnimationDictionary("rcmminute2"), "kneeling_arrest_idle", 2f, 2f, AnimationFlags.Loop);
        }

        internal static AnimationTask StandUpFromKneel(Ped ped)
        {
            return ped.TaskPlayAnim(new AnimationDictionary("rcmfanatic1"), "kneel_exit", 2f, AnimationFlags.None);
        }

        internal static Task FollowPlayer(Ped ped)
        {
            NativeFunctions.TaskFollowToOffsetOfEntity(ped, Helper.MainPlayer, Vector3.Zero, 1f, -1, 6f, true);
            // The native returns no task handle, so the running task is looked up on the ped by
            // its name.
            return Task.GetTask(ped, "TASK_FOLLOW_TO_OFFSET_OF_ENTITY");
        }

        internal static Task FaceAwayFromPed(this Ped pedToTurn, Ped pedToFaceAwayFrom)
        {
            // Mirrors the other ped's position through this ped. With the turning ped at (0,0,0)
            // and the other at (2,0,0), the target is (-2,0,0), directly away from the other ped.
            var behindPos = pedToTurn.Position + (pedToTurn.Position - pedToFaceAwayFrom.Position);
            NativeFunctions.TaskTurnToFaceCoord(pedToTurn, behindPos, 0);
            return Task.GetTask(pedToTurn, "TASK_TURN_PED_TO_FACE_COORD");
        }

        internal static void TurnInCircle(this Ped ped)
        {
            // Targets lie to the right, behind, to the left, then in front, so each step turns the
            // ped a quarter circle.
            var directions = new[]
            {
                ped.GetOffsetPositionRight(3f),
                ped.GetOffsetPositionFront(-3f),
                ped.GetOffsetPositionRight(-3f),
                ped.GetOffsetPositionFront(3f)
            };
            
            foreach (var dir in directions)
            {
                NativeFunctions.TaskTurnToFaceCoord(ped, dir, 2000);
                // Each turn is given 2000 ms plus a small margin, so a full circle blocks the
                // fiber for about 8.4 seconds.
                GameFiber.Wait(2100);
                // Checked after each wait, so a ped that becomes unavailable stops the sequence
                // before the next turn.
                if (!ped.IsAvailable()) break;
            }
        }
    }
}
