/*
 * Holds at most one current on-foot traffic stop and edits its participant list. Create refuses
 * the vehicle that is the current pullover vehicle, replaces the current stop, and registers
 * runtime data for the vehicle if it has none. Current ends and forgets a stop that has turned
 * invalid when it is read, so callers see only a valid stop or null. Removing the last participant
 * ends the stop.
 */
using System.Linq;
using PolicingRedefined.Engine;
using PolicingRedefined.Interaction.Assets.VehicleAttributes;
using Rage;

namespace PolicingRedefined.Interaction.Modules.TrafficStop;

internal static class OnFootTrafficStopController
{
	private static OnFootTrafficStop _current;
	internal static OnFootTrafficStop Current
	{
		get
		{
			if(_current == null) return null;
			if(_current.IsValid) return _current;

			// An invalid stop is ended and cleared lazily here, on the first read after it became
			// invalid.
			EndCurrent();
			return null;
		}
	}

	internal static OnFootTrafficStop Create(Vehicle suspectVehicle)
	{
		if(TrafficStopController.PulloverVehicle == suspectVehicle) return null;

		Logger.LogDebug(nameof(OnFootTrafficStopController) + ": Traffic stop initiated.");

		_current = new OnFootTrafficStop(suspectVehicle);

		if(!VehicleRuntimeDataController.HasVehicleRuntimeData(suspectVehicle)) VehicleRuntimeDataController.GenerateAndRegisterVehicleRuntimeData(suspectVehicle);

		return _current;
	}

	internal static void EndCurrent(bool dismiss = true)
	{
		if(_current == null) return;

		Logger.LogDebug(nameof(OnFootTrafficStopController) + ": Traffic stop ended.");

		// Passing fromController true keeps End from calling ResetCurrent, because the field is
		// nulled on the next line.
		_current.End(dismiss, true);
		_current = null;
	}

	internal static void ResetCurrent()
	{
		// Nulls the slot without calling End; OnFootTrafficStop.End uses it after doing its own
		// cleanup.
		_current = null;
	}

	internal static bool DoesCurrentHavePed(Ped ped)
	{
		return Current != null && Current.Participants.Contains(ped);
	}

	internal static void RemovePedFromCurrent(Ped ped)
	{
		if(!DoesCurrentHavePed(ped)) return;

		RemoveParticipant(ped);
	}

	internal static void ClearCurrentParticipants()
	{
		// Iterates a copy, because RemoveParticipant removes from the live list during the loop.
		foreach(var ped in Current.Participants.ToList())
		{
			RemoveParticipant(ped);
		}
	}
	
	private static void RemoveParticipant(Ped ped)
	{
		Current.Participants.Remove(ped);

		Logger.LogDebug($"{nameof(OnFootTrafficStop)} #{Current.Handle}: Removed '{ped.Model.Name}'.");

		// Removing the last ped ends the stop; after that, Current returns null.
		if(Current.Participants.Count == 0) EndCurrent();
	}
}
