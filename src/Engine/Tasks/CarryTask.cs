/*
 * Makes two peds carry one prop together: Rear leads, and Front is attached to the prop and
 * follows Rear's heading and walking speed each frame. Start checks that both peds and the prop
 * exist, makes the peds persistent and unarmed, locks weapon switching and ragdoll, and starts
 * looping upper-body animations. It then runs ProcessCore on a fiber until a ped or the prop is
 * lost. Stop restores the peds and deletes the prop. Subclasses hook in through SubStart,
 * FailProcess, SubProcess and GetInstanceInfo.
 */
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;
using Rage;
using System;
using System.Threading;

namespace PolicingRedefined.Engine.Tasks
{
	internal class CarryTask : EntityTask
	{
		private const string FrontDict = "anim@amb@business@meth@meth_monitoring_no_work@";
		private const string FrontAnim = "turnaround_idle_v1_lazycook";
		internal const string RearDict = "missfam5_yoga";
		internal const string RearAnim = "start_pose";
		/// <summary>
		/// The animations loop and play only on the upper body as a secondary task, so the legs
		/// stay free to walk under them.
		/// </summary>
		internal const AnimationFlags AnimFlags = AnimationFlags.Loop | AnimationFlags.SecondaryTask | AnimationFlags.UpperBodyOnly;

		internal bool IsValid { get; private protected set; }
		internal readonly Ped Rear;
		internal readonly Ped Front;
		internal readonly Prop CarryObject;
		internal readonly Vector3 FrontOffset;
		internal readonly Vector3 FrontRotation;

		private string _frontModel;
		private string _rearModel;

		internal CarryTask(Ped rear, Ped front, Prop carryObject, Vector3 frontOffset, Vector3 frontRotation)
		{
			Rear = rear;
			Front = front;
			CarryObject = carryObject;
			FrontOffset = frontOffset;
			FrontRotation = frontRotation;
		}

		private protected bool FailStart()
		{
			// A true IsValid means the task is already running, so a second Start is refused.
			return IsValid || !Front.IsAvailable() || !Rear.IsAvailable() || !CarryObject.PropObject.Exists();
		}
		internal override void Start()
		{
			if (FailStart())
			{
				return;
			}
			Front.SetPersistent(true);
			Rear.SetPersistent(true);
			Front.Inventory.GiveNewWeapon("weapon_unarmed", 0, true);
			Rear.Inventory.GiveNewWeapon("weapon_unarmed", 0, true);
			NativeFunctions.SetCanSwitchWeapon(Front, false);
			NativeFunctions.SetCanSwitchWeapon(Rear, false);
			// Rear's pose is only started if it is not already playing, so a running pose is not
			// reset. Front's tasks are always cleared and its pose is restarted.
			if (!NativeFunctions.IsEntityPlayingAnim(Rear, RearDict, RearAnim, 3))
			{
				Rear.TaskPlayAnim(new AnimationDictionary(RearDict), RearAnim, 4f, AnimFlags);
			}
			Front.Tasks.Clear();
			Front.TaskPlayAnim(new AnimationDictionary(FrontDict), FrontAnim, 4f, AnimFlags);
			NativeFunctions.AttachEntityToEntity(Front, CarryObject, 0, FrontOffset, FrontRotation);
			Front.CanRagdoll = false;
			Rear.CanRagdoll = false;
			SubStart();
			Info("Start");
			// Set before the fiber starts, so the loop in ProcessCore passes its first check.
			IsValid = true;
			TaskFiber = GameFiber.StartNew(ProcessCore, "CarryTask(" + GetInstanceInfo() + ")");
		}
		private protected virtual void SubStart()
		{
		}
		internal override void Stop()
		{
			if (!IsValid)
			{
				return;
			}
			// Cleared first, so a second Stop call returns early and the ProcessCore loop exits.
			IsValid = false;
			Info("Stop");
			if (Rear.Exists())
			{
				Rear.CanRagdoll = true;
				if (Rear.IsAlive)
				{
					NativeFunctions.SetCanSwitchWeapon(Rear, true);
					Rear.ClearAllTasks();
				}
			}
			if (Front.Exists())
			{
				NativeFunctions.DetachEntity(Front, true, true);
				Front.CanRagdoll = true;
				if (Front.IsAlive)
				{
					NativeFunctions.SetCanSwitchWeapon(Front, true);
					Front.ClearAllTasks();
				}
			}
			if (CarryObject.PropObject.Exists())
			{
				CarryObject.Delete();
			}
			base.Stop();
		}

		private protected override void ProcessCore()
		{
			try
			{
				while (IsValid)
				{
					// Losing either ped or the prop, or a true FailProcess from a subclass, calls
					// Stop, which also ends this loop.
					if (!Rear.IsAvailable() || !Front.IsAvailable() || !CarryObject.PropObject.Exists() || FailProcess())
					{
						Stop();
						return;
					}
					Front.Heading = Rear.Heading;
					// Front's min and max blend ratios are both pinned to Rear's desired ratio, so
					// their speeds match. The value is 0 when Rear is stopped, and Front is then
					// held with a 100 ms stand-still each frame.
					float desiredMoveBlendRatio = Rear.IsStopped ? 0f : NativeFunctions.GetPedDesiredMoveBlendRatio(Rear);
					NativeFunctions.SetPedMinMoveBlendRatio(Front, desiredMoveBlendRatio);
					NativeFunctions.SetPedMaxMoveBlendRatio(Front, desiredMoveBlendRatio);
					// Poses cut off by other tasks are reapplied, but not while the ped is
					// ragdolling.
					if (!NativeFunctions.IsEntityPlayingAnim(Rear, RearDict, RearAnim, 3) && !Rear.IsRagdoll)
					{
						Rear.TaskPlayAnim(new AnimationDictionary(RearDict), RearAnim, 4f, AnimFlags);
					}
					if (!NativeFunctions.IsEntityPlayingAnim(Front, FrontDict, FrontAnim, 3) && !Front.IsRagdoll)
					{
						Front.TaskPlayAnim(new AnimationDictionary(FrontDict), FrontAnim, 4f, AnimFlags);
					}
					if (desiredMoveBlendRatio == 0f)
					{
						Front.Tasks.StandStill(100);
					}
					SubProcess();
					GameFiber.Yield();
				}
			}
			catch (ThreadAbortException)
			{
				// ignored
			}
			catch (Exception e)
			{
				Logger.LogException(e, "CarryTask.cs: ProcessCore");
				BasicUI.DisplayErrorNotification();
			}
		}
		private protected virtual bool FailProcess()
		{
			return false;
		}
		private protected virtual void SubProcess()
		{
		}

		private void Info(string status)
		{
			Logger.LogDebug("CarryTask: " + status + " (" + GetInstanceInfo() + ").");
		}
		/// <summary>
		/// Model names are cached on the first call, which is Start's log line. Later logs,
		/// including Stop's, reuse them without reading the peds again.
		/// </summary>
		private protected virtual string GetInstanceInfo()
		{
			if (_frontModel == null)
			{
				_frontModel = Front.Model.Name;
			}
			if (_rearModel == null)
			{
				_rearModel = Rear.Model.Name;
			}
			return "Front=" + _frontModel + ", Rear=" + _rearModel;
		}
	}
}
