using System.Collections.Generic;
using System.Linq;
using System.Text;

using Rage;
using CommonDataFramework.Modules;
using CommonDataFramework.Modules.VehicleDatabase;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Modules.General;
using PolicingRedefined.Interaction.Modules.VehicleStop;
using PolicingRedefined.Settings;

namespace PolicingRedefined.Interaction.Assets.VehicleAttributes;

internal sealed class VehicleRuntimeData
{
    private readonly Vehicle _reference;

    internal readonly VehicleData Record;
	internal readonly bool IsRegistrationWithDriver;
	internal readonly bool IsInsuranceWithDriver;
	private List<SearchItem> _vehicleSearchItems;
	internal List<SearchItem> VehicleSearchItems => _vehicleSearchItems ??= PolicingRedefined.Interaction.Assets.VehicleAttributes.VehicleSearchItems.Generate(_reference);

    internal bool HasBeenObserved = false;
    internal bool HasBeenSearched = false;
    internal readonly float TintLevel;

    internal VehicleRuntimeData(Vehicle reference)
    {
        _reference = reference;

        Record = VehicleDataController.GetVehicleData(reference);

        IsRegistrationWithDriver = !Helper.GetRandomChance(
            PRSettingsHolder.ISettings.VehicleRegNotWithDriverChance); // reverse.

        IsInsuranceWithDriver = !Helper.GetRandomChance(
            PRSettingsHolder.ISettings.VehicleInsNotWithDriverChance); // reverse.

        TintLevel = TintReader.GetTintVlt(reference, VehicleExtensions.GetWindowTintLevel(reference));
    }

    #region VehicleSearchItems.

    internal void AddVehicleSearchItem(SearchItem item)
	{
		item.SetFoundInVehicle(_reference);
		VehicleSearchItems.Add(item);
	}

	internal void OverwriteVehicleSearchItems(params SearchItem[] items)
	{
		_vehicleSearchItems = items.ToList();
		foreach (var it in _vehicleSearchItems)
		{
			it.SetFoundInVehicle(_reference);
		}
	}

	internal void ClearVehicleSearchItems()
	{
		if (_vehicleSearchItems == null)
		{
			_vehicleSearchItems = new();
		}
		else
		{
			_vehicleSearchItems.Clear();
		}
	}

	#endregion
	#region IsVehicleRegistrationAvailableOnSearch.

	internal bool IsVehicleRegistrationAvailableRightNow()
	{
		return Record.Registration.Status != EDocumentStatus.NotValid && IsRegistrationWithDriver;
	}

	/// <summary>
	/// Returns a formatted text of current registration data of the owner.
	/// </summary>
	/// <returns>A text with formatted new line character.</returns>
	internal string GetVehicleRegistrationAsString(bool checkDriver = true)
	{
		if (checkDriver)
		{
			bool isValid = Record.Registration.Status != EDocumentStatus.NotValid;
			if (!IsRegistrationWithDriver || !isValid)
			{
				return PRSettingsHolder.LSettings.DocumentDriverNoRegistration;
			}
		}
		if (Record.Registration.Status == EDocumentStatus.NotValid)
		{
			return PRSettingsHolder.LSettings.DocumentNoRegistration;
		}

		var str = new StringBuilder(PRSettingsHolder.LSettings.Owner + ": ~b~" + Record.Owner.FullName.TrimStart() + "~s~~n~");
		str.Append(string.Format("{0}: ~b~{1}~s~~n~", PRSettingsHolder.LSettings.Address, Record.Owner.Address));
		str.Append(PRSettingsHolder.LSettings.LicensePlate + ": ~b~" + _reference.LicensePlate + "~s~~n~");
		str.Append(string.Format("{0}: ~b~{1:MM/dd/yyyy}~s~~n~", PRSettingsHolder.LSettings.ExpirationDate, Record.Registration.ExpirationDate));
		str.Append(string.Format("{0}: ~b~{1}~s~", PRSettingsHolder.LSettings.Vin, Record.Vin)); // last
		return str.ToString();
	}

	#endregion
	#region IsVehicleInsuranceAvailableOnSearch.

	internal bool IsVehicleInsuranceAvailableRightNow()
	{
		return Record.Insurance.Status != EDocumentStatus.NotValid && IsInsuranceWithDriver;
	}

	/// <summary>
	/// Returns a formatted text of current insurance data of the owner.
	/// </summary>
	/// <returns>A text with formatted new line character.</returns>
	internal string GetVehicleInsuranceAsString(bool checkDriver = true)
	{
		if (checkDriver)
		{
			bool isValid = Record.Insurance.Status != EDocumentStatus.NotValid;
			if (!IsInsuranceWithDriver || !isValid)
			{
				return PRSettingsHolder.LSettings.DocumentDriverNoInsurance;
			}
		}
		if (Record.Insurance.Status == EDocumentStatus.NotValid)
		{
			return PRSettingsHolder.LSettings.DocumentNoInsurance;
		}

		var str = new StringBuilder(PRSettingsHolder.LSettings.Holder + ": ~b~" + Record.Owner.FullName.TrimStart() + "~s~~n~");
		str.Append(string.Format("{0}: ~b~{1}~s~~n~", PRSettingsHolder.LSettings.Address, Record.Owner.Address));
		str.Append(PRSettingsHolder.LSettings.LicensePlate + ": ~b~" + _reference.LicensePlate + "~s~~n~");
		str.Append(string.Format("{0}: ~b~{1:MM/dd/yyyy}~s~~n~", PRSettingsHolder.LSettings.ExpirationDate, Record.Insurance.ExpirationDate));
		return str.ToString();
	}

	#endregion
}

internal static class VehicleRuntimeDataController
{
	private static readonly Dictionary<Vehicle, VehicleRuntimeData> Data = new();

	internal static void Initialize()
	{
		Logger.LogDebug("Initialized: " + nameof(VehicleRuntimeDataController) + ".");
		CommonDataFramework.API.CDFEvents.OnVehicleDataRemoved += OnVehicleDataRemoved;
	}

	internal static void Clear()
	{
		CommonDataFramework.API.CDFEvents.OnVehicleDataRemoved -= OnVehicleDataRemoved;
		Data.Clear();
		
		Logger.LogDebug(nameof(VehicleRuntimeDataController) + ": Cleared.");
	}

	/// <summary>
	/// Registers a new runtime data to the data key value pair dictionary.
	/// </summary>
	/// <remarks>
	/// This method must run if the vehicle runtime data is not yet passed from a different method.
	/// </remarks>
	/// <param name="vehicle">A vehicle.</param>
	/// <param name="runtimeData">A runtime data.</param>
	internal static void RegisterVehicleRuntimeData(Vehicle vehicle, VehicleRuntimeData runtimeData)
	{
		if (Data.ContainsKey(vehicle))
		{
			Logger.LogDebug("Vehicle runtime data already exists.");
			return;
		}
		Data.Add(vehicle, runtimeData);
		Logger.LogDebug("Registered new vehicle runtime data.");
	}

	internal static VehicleRuntimeData GenerateAndRegisterVehicleRuntimeData(Vehicle vehicle)
	{
		var runtimeData = new VehicleRuntimeData(vehicle);
		Data.Add(vehicle, runtimeData);
		Logger.LogDebug("VehicleRuntimeData: Generated.");
		return runtimeData;
	}

	/// <summary>
	/// Removes a vehicle runtime data from the system based on the given vehicle as a key.
	/// </summary>
	/// <param name="vehicle">A vehicle.</param>
	internal static void RemoveVehicleRuntimeData(Vehicle vehicle)
	{
		Data.Remove(vehicle);
		Logger.LogDebug("VehicleRuntimeData: Removed.");
	}

	/// <summary>
	/// Checks if the given vehicle currently exists in the vehicle runtime data dictionary.
	/// </summary>
	/// <param name="vehicle">A vehicle.</param>
	/// <returns><c>true</c> if the given vehicle exists in the dictionary, <c>false</c> if not.</returns>
	/// <remarks>
	/// Must be used to prevent accessing runtime data that is not yet generated.
	/// </remarks>
	internal static bool HasVehicleRuntimeData(this Vehicle vehicle) => Data.ContainsKey(vehicle);

	/// <summary>
	/// Gets or creates the vehicle runtime data from the given vehicle as a key.
	/// </summary>
	/// <param name="vehicle">A vehicle.</param>
	/// <returns>The existing vehicle runtime data based on the given vehicle; otherwise, a new instance of vehicle runtime data.</returns>
	internal static VehicleRuntimeData GetVehicleRuntimeData(this Vehicle vehicle)
	{
		if (!vehicle.Exists())
		{
			return null;
		}
		if (!Data.TryGetValue(vehicle, out var runtime))
		{
			runtime = GenerateAndRegisterVehicleRuntimeData(vehicle);
		}
		return runtime;
	}

	private static void OnVehicleDataRemoved(Vehicle vehicle, VehicleData vehicleData)
	{
		Data.Remove(vehicle);
		VehicleStopController.IgnoredVehicles.Remove(vehicle);
	}
}
