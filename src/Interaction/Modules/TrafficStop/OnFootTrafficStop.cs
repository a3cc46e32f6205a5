/*
 * Tracks one on-foot traffic stop around a suspect vehicle. The constructor makes the vehicle and
 * its occupants persistent, puts a red car blip on it, holds the driver in place, and then starts
 * a fiber that watches the stop every frame. The watcher ends the stop when the driver is
 * unavailable, the player dies, the driver joins an active pursuit, or the player moves more than
 * 400 units away. End undoes persistence when dismissing, removes the blip, and clears the
 * controller's slot if it still points here. It then closes the traffic stop menu for this vehicle
 * and raises the ended event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.API;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets.VehicleAttributes;
using PolicingRedefined.Interaction.Modules.VehicleStop;
using Rage;

namespace PolicingRedefined.Interaction.Modules.TrafficStop;

internal sealed class OnFootTrafficStop
{
    /// <summary>
    /// Compared with DistanceSquared, so it stands for 400 units (400 × 400 = 160000) without
    /// taking a square root.
    /// </summary>
    private const float DefaultMaxDistSq = 160_000f;

	private readonly GameFiber _fiber;
	
	internal readonly PRHandle Handle;

	internal readonly Vehicle SuspectVehicle;
	internal readonly Ped Driver;
	internal List<Ped> Participants { get; private set; }
	
	internal Blip Blip { get; private set; }

	internal bool IsValid { get; private set; }

	internal OnFootTrafficStop(Vehicle suspectVehicle)
	{
		SuspectVehicle = suspectVehicle;
		SuspectVehicle.IsPersistent = true;
		
		SetBlip();

		Driver = suspectVehicle.Driver;
		// A snapshot of the occupants at creation; peds who enter the vehicle later are not added.
		Participants = suspectVehicle.Occupants.ToList();
		Participants.SetPersistent(true);
		
		Driver.Tasks.PerformDrivingManeuver(VehicleManeuver.Wait);
			
		IsValid = true;

		Handle = new PRHandle();

		// The fiber starts only after IsValid is set, because Process loops only while IsValid is
		// true.
		_fiber = GameFiber.StartNew(Process);
		OnFootTrafficStopAPI.InvokeOnFootTrafficStopStarted(Handle);
	}

	internal void End(bool dismiss = true, bool fromController = false)
	{
		// Makes End idempotent, so a second call from the watcher or the controller does nothing.
		if(!IsValid) return;

		// With dismiss false, as in the pursuit case, the vehicle and peds stay persistent.
		if(dismiss)
		{
			if (SuspectVehicle.Check())
			{
				SuspectVehicle.IsPersistent = false;
			}
			Participants?.SetPersistent(false);
		}
		Participants = [];

		if(Blip.Check()) Blip.Delete();

		IsValid = false;

		// When fromController is true, the controller nulls its own field. Otherwise the slot is
		// reset only if it still holds this stop's handle, so a newer stop is not dropped.
		if(!fromController)
		{
			if(OnFootTrafficStopController.Current?.Handle == Handle)
			{
				OnFootTrafficStopController.ResetCurrent();
			}
		}

		if(TrafficStopMenu.SuspectVehicle == SuspectVehicle)
		{
			TrafficStopMenu.Instance.Close();
		}

		OnFootTrafficStopAPI.InvokeOnFootTrafficStopEnded(Handle);
		Logger.LogDebug($"Abort: {nameof(OnFootTrafficStop)} #{Handle}.");
		// The fiber is aborted last, so cleanup and the ended event happen before it stops.
		_fiber.AbortSafe();
	}

	private void Process()
	{
		Logger.LogDebug($"Initialized: {nameof(OnFootTrafficStop)} #{Handle}.");
		try
		{
			while(EntryPoint.IsOnDuty && IsValid)
			{
				if(!Driver.IsAvailable() || Helper.IsMainPlayerDead)
				{
					End(fromController: false);
					break;
				}
				if(PursuitHelper.IsPursuitActive && Functions.IsPedInPursuit(Driver))
				{
					// The pursuit case passes dismiss false, keeping the vehicle and occupants
					// persistent.
					End(false, false);
					break;
				}

				if(Helper.MainPlayer.DistanceSquared(Driver) > DefaultMaxDistSq)
				{
					End(fromController: false);
					break;
				}

				GameFiber.Yield();
			}
		}
		catch(ThreadAbortException)
		{
			//Ignore
		}
		catch(System.Exception ex)
		{
			Logger.LogException(ex, $"{nameof(OnFootTrafficStop)}.cs: Process(Handle: {Handle})");
			BasicUI.DisplayErrorNotification();
		}
	}

	private void SetBlip()
	{
		// Reuses the blip if it still exists; the styling below is applied either way.
		if(!Blip.Check()) Blip = new Blip(SuspectVehicle);
		Blip.Sprite = BlipSprite.Car;
		Blip.Color = Color.Red;
		Blip.Scale = 0.925f;
	}
}
