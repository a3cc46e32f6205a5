/*
 * Lets the player pick up a dead ped, drag it around and put it down again. Start launches
 * ProcessCore on a fiber and publishes the instance through the static PlayerInstance. ProcessCore
 * walks the player to the body and revives it as an invincible, frozen puppet for the pick-up
 * animation. It then loops every frame, pinning the body in front of the player, swapping drag and
 * idle animations on the back control and turning both peds on left or right. The IsValid flag
 * ties Start, the loop and Stop together: Stop clears it first, which ends the loop and makes
 * repeated Stop calls return at once.
 */
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Settings;
using System;
using PolicingRedefined.Engine.Natives;
using Rage;

namespace PolicingRedefined.Engine.Tasks
{
    internal sealed class DragDeadPedTask : EntityTask
    {
        private const string DefaultAnimDict        = "combat@drag_ped@";
        private const string DefaultPickUpDraggerAnim = "injured_pickup_back_plyr";
        private const string DefaultPickUpTargetAnim = "injured_pickup_back_ped";
        private const string DefaultDragDraggerAnim = "injured_drag_plyr";
        private const string DefaultDragTargetAnim  = "injured_drag_ped";
        private const string DefaultPutDownDraggerAnim = "injured_putdown_plyr";
        private const string DefaultPutDownTargetAnim  = "injured_putdown_ped";
        /// <summary>
        /// Flag set shared by both drag animations in PlayDragAnim.
        /// </summary>
        private const AnimationFlags DefaultDragAnimFlags = AnimationFlags.Loop | (AnimationFlags)0x8; // 9

        internal readonly Ped Dragger;
        internal readonly Ped Target;

        private string _draggerModel;
        private string _targetModel;

        /// <summary>
        /// Set by Start and cleared by either Stop path. Other code can use it to find the drag the
        /// player is currently doing.
        /// </summary>
        internal static DragDeadPedTask PlayerInstance { get; private set; }

        internal bool IsValid { get; private set; }
        /// <summary>
        /// Reads the main player's death state, not Dragger's own, which matches the constructor's
        /// rule that Dragger is a player.
        /// </summary>
        private bool IsDraggerAlive => !Helper.IsMainPlayerDead;

        internal DragDeadPedTask(Ped dragger, Ped target)
        {
            if (!dragger.IsPlayer) { throw new NotImplementedException("Only players can drag dead peds."); }

            Dragger = dragger;
            Target = target;
        }

        internal override void Start()
        {
            // IsValid blocks a second Start while a drag is running.
            if (IsValid || !IsDraggerAlive || !Target.Exists()) { return; }

            Info(nameof(Start));
            IsValid = true;
            TaskFiber = GameFiber.StartNew(ProcessCore, $"{nameof(DragDeadPedTask)}({GetInstanceInfo()})");

            PlayerInstance = this;
        }

        /// <summary>
        /// With playAnim, plays the put-down pair and blocks for 4 s with GameFiber.Wait, so it
        /// must be called from a fiber. Without it, it only releases control and the body at once.
        /// Both paths kill the target and abort TaskFiber through base.Stop.
        /// </summary>
        internal void Stop(bool playAnim = true)
        {
            if (!IsValid) { return; }
            IsValid = false;

            Info(nameof(Stop));

            if (playAnim)
            {
                // Invincibility set during pick-up is lifted before the put-down so the later Kill
                // can take effect.
                Target.IsInvincible = false;

                Dragger.TaskPlayAnim(DefaultAnimDict, DefaultPutDownDraggerAnim, 2f);

                // Frozen 0.4 m in front of the dragger for the 4 s put-down so the target stays in
                // place during the animation.
                Target.Position = Dragger.GetOffsetPositionFront(0.4f);
                Target.IsPositionFrozen = true;
                Target.TaskPlayAnim(DefaultAnimDict, DefaultPutDownTargetAnim, 2f);

                GameFiber.Wait(4000);
                Target.IsPositionFrozen = false;
                PlayerInstance = null;

                NativeFunctions.SetCanSwitchWeapon(Dragger, true);

                BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.LetPedGoResult);

                // Resurrect kept the target alive while dragged, so it is killed again to leave a
                // body, and persistence is dropped so the game may clean it up.
                if (Target.Exists())
                {
                    Target.Tasks.ClearImmediately();
                    Target.SetPersistent(false);
                    Target.Kill();
                }

                base.Stop();
            }
            else
            {
                PlayerInstance = null;

                // Dragger is only touched when the player is alive. The early-exit path is also
                // used when the player has died.
                if (IsDraggerAlive)
                {
                    NativeFunctions.SetCanSwitchWeapon(Dragger, true);
                    Dragger.Tasks.Clear();
                }

                if (Target.Exists())
                {
                    Target.IsInvincible = false;
                    Target.Kill();
                    Target.SetPersistent(false);
                }
                
                base.Stop();
            }
        }

        private protected override void ProcessCore()
        {
            BasicUI.DisplayLoadingMessage(PRSettingsHolder.LSettings.DragDeadPedStart);
            // Unarmed is equipped and weapon switching blocked for the whole drag. Both Stop paths
            // switch it back on.
            Dragger.Inventory.GiveNewWeapon("weapon_unarmed", 1, true);
            NativeFunctions.SetCanSwitchWeapon(Dragger, false);

            Target.SetPersistent(true);
            
            // Walks to a point 1.2 m back from the target along the dragger's current forward
            // direction, keeping the current heading, and waits at most 15 s.
            Dragger.Tasks
                   .FollowNavigationMeshToPosition(Target.Position - Dragger.ForwardVector * 1.2f, Dragger.Heading, 1f)
                   .WaitForCompletion(15000);

            if (!Target.Exists() || !Dragger.Exists())
            {
                Stop(false);
                return;
            }

            AnimationDictionary dict = new AnimationDictionary(DefaultAnimDict);
            dict.LoadAndWait();

            // The body is revived so it can play the target-side animations. Invincibility keeps
            // it from dying again while dragged.
            Target.Resurrect();
            Target.IsInvincible = true;
            Target.Position = Dragger.GetOffsetPositionFront(0.9f);
            Target.IsPositionFrozen = true;
            Target.Heading = Dragger.Heading;

            NativeFunctions.SetCanSwitchWeapon(Target, false);

            AnimationTask pickUpTargetTask = Target.TaskPlayAnim(dict, DefaultPickUpTargetAnim, 8f, AnimationFlags.None);
            Target.KeepTasks = true;
            Dragger.TaskPlayAnim(dict, DefaultPickUpDraggerAnim);

            // Waits for the target's pick-up animation, at most 5 s, before snapping it to the 0.5
            // m drag offset the loop keeps.
            pickUpTargetTask.WaitForCompletion(5000);

            Target.Position = Dragger.GetOffsetPositionFront(0.5f);

            GameFiber.Wait(1000);

            PlayDragAnim();

            // Unfrozen only once the drag animation is running, so the per-frame position updates
            // can move it.
            Target.IsPositionFrozen = false;

            BasicUI.DisplayHelpMessage(string.Format(PRSettingsHolder.LSettings.DragDeadPedInProgress,
                                                     PRSettingsHolder.ISettings.GetOpenMenuString()));

            while (IsValid)
            {
                // Losing the player or the target ends without the put-down animation. The menu
                // key ends with it.
                if (!IsDraggerAlive || !Target.IsAvailable())
                {
                    Stop(false);
                    return;
                }
                else if (PRSettingsHolder.ISettings.IsOpenMenuPressed())
                {
                    Stop();
                    return;
                }

                // Re-pinned each frame 0.5 m in front with the same heading, because the target is
                // not attached and would otherwise drift from the dragger.
                Target.Position = Dragger.GetOffsetPositionFront(0.5f);
                Target.Heading = Dragger.Heading;
                NativeFunctions.StopCurrentPlayingSpeech(Target);
                // Default controls are disabled each frame, and the movement controls are read
                // directly below.
                Helper.DisableDefaultPlayerControls();

                // Holding back starts the drag loop if it is not already playing. Releasing it
                // while the drag loop plays swaps to the idle pose, so each animation is restarted
                // only on a change.
                if (Game.IsControlPressed(0, GameControl.MoveDownOnly))
                {
                    if (!NativeFunctions.IsEntityPlayingAnim(Dragger, DefaultAnimDict, DefaultDragDraggerAnim, 3))
                    {
                        PlayDragAnim();
                    }
                }
                else if (NativeFunctions.IsEntityPlayingAnim(Dragger, DefaultAnimDict, DefaultDragDraggerAnim, 3))
                {
                    PlayIdleDragAnim();
                }

                // Turning only applies while moving faster than 0.2, one degree per frame per held
                // side. Both headings are set together so the target stays aligned.
                if (Dragger.Speed > 0.2f)
                {
                    if (Game.IsControlPressed(0, GameControl.MoveLeftOnly))
                    {
                        Dragger.Heading = Target.Heading = MathHelper.RotateHeading(Dragger.Heading, -1f);
                    }
                    else if (Game.IsControlPressed(0, GameControl.MoveRightOnly))
                    {
                        Dragger.Heading = Target.Heading = MathHelper.RotateHeading(Dragger.Heading, 1f);
                    }
                }

                GameFiber.Yield();
            }
        }

        private void PlayDragAnim()
        {
            Dragger.TaskPlayAnim(new AnimationDictionary(DefaultAnimDict), DefaultDragDraggerAnim, 8f, -2f, DefaultDragAnimFlags);
            Target.TaskPlayAnim(new AnimationDictionary(DefaultAnimDict), DefaultDragTargetAnim, 8f, -2f, DefaultDragAnimFlags);
        }

        private void PlayIdleDragAnim()
        {
            // Idle pose reuses the pick-up animations with StayInEndFrame so both peds hold a
            // still stance between drag steps.
            Dragger.TaskPlayAnim(new AnimationDictionary(DefaultAnimDict), DefaultPickUpDraggerAnim, 8f, -4f, AnimationFlags.StayInEndFrame, 0.9f);
            Target.TaskPlayAnim(new AnimationDictionary(DefaultAnimDict), DefaultPickUpTargetAnim, 8f, -4f, AnimationFlags.StayInEndFrame, 0.9f);
        }

        private void Info(string status)
        {
            // Model names are cached on first use. Start calls this while Target is known to
            // exist, so later log lines reuse those names.
            _draggerModel ??= Dragger.Model.Name;
            _targetModel  ??= Target.Model.Name;

            Logger.LogDebug($"{nameof(DragDeadPedTask)}: {status} ({GetInstanceInfo()}).");
        }

        private string GetInstanceInfo()
        {
            _draggerModel ??= Dragger.Model.Name;
            _targetModel  ??= Target.Model.Name;

            return $"Dragger={_draggerModel}, Target={_targetModel}";
        }
    }
}
