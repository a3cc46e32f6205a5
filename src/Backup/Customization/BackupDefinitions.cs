/*
 * Loads backup unit configuration from three XML files and uses it to pick which vehicle division
 * answers a backup request of a given type at a given world position. Each file is first offered
 * to UBConverter and is parsed directly only when no conversion happens. Initialize clears all
 * tables, then fills a per-county table and a per-zone table keyed by backup type name. Special
 * units write into those same two tables under their own names and are also indexed by name. At
 * dispatch time, GetLocalBackupVariation tries the zone table before the county table, and
 * BackupVehicleDivisionDistribution makes the weighted random pick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using LSPD_First_Response.Engine.Scripting;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Backup.Customization.Conversion;
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.IO;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Engine.Utility.Resources;
using Rage;

namespace PolicingRedefined.Backup.Customization
{
	internal static class BackupDefinitions
	{
		/// <summary>
		/// Log prefix passed to both readers when they process special units, so their messages can
		/// be told apart from the default and custom readers.
		/// </summary>
		private const string SpecialUnitLog = "BackupSpecialUnitDefinitions";

		/// <summary>
		/// Mapping by backup type and county.
		/// </summary>
		private static readonly Dictionary<string, Dictionary<EWorldZoneCounty, BackupVehicleDivisionDistribution>> BackupUnitsByCounty = [];

		/// <summary>
		/// Mapping by backup type and zone.
		/// </summary>
		private static readonly Dictionary<string, Dictionary<uint, BackupVehicleDivisionCustomDistribution>> BackupUnitsByZone = [];

		/// <summary>
		/// Keyed by each special unit's Name. Entries are added with Add, so a duplicate or null
		/// name throws, and Initialize then reports failure.
		/// </summary>
		internal static readonly Dictionary<string, BackupSpecialUnitDefinition> SpecialBackupUnitsByName = [];

		/// <summary>
		/// Each of these relative paths goes first to UBConverter.TryConvertUBToPR and is only
		/// deserialized as XML when that call returns false.
		/// </summary>
		private const string DPath = "plugins/LSPDFR/PolicingRedefined/Backup/DefaultRegions.xml";
		private const string CPath = "plugins/LSPDFR/PolicingRedefined/Backup/CustomRegions.xml";
		private const string SPath = "plugins/LSPDFR/PolicingRedefined/Backup/SpecialUnits.xml";

		/// <summary>
		/// Root object from the special units file, assigned by LoadSpecialUnitDefinitions; it
		/// stays null until Initialize has reached that step.
		/// </summary>
		internal static BackupSpecialUnitDefinitions SpecialBackupUnits;

		/// <summary>
		/// Returns true only when all three loads finish without throwing. Any exception is logged
		/// and turned into false, so callers must check the result rather than rely on exceptions.
		/// </summary>
		internal static bool Initialize()
		{
			try
			{
				Logger.LogDebug("Initializing: Backup Definitions.");

				// Clearing first means a repeated Initialize starts from empty tables, and
				// SpecialBackupUnitsByName.Add will not collide with names from a previous run.
				ClearReadings();

				// Order matters: special units are loaded last and store into the same tables with
				// indexer assignment, so a special unit named like a standard type, e.g.
				// "LocalPatrol", replaces that type's entries.
				LoadDefaultDefinitions();
				LoadCustomDefinitions();
				LoadSpecialUnitDefinitions();

				if (UBConverter.HadAnySuccessfulConversion)
				{
					BasicUI.DisplayNotification("~b~Detected UB", "~g~Successfully~s~ imported your UB configuration(s).", false);
				}

				return true;
			}
			catch (DivideByZeroException ex)
			{
				// Divide-by-zero failures abort loading the same way as the general case below,
				// but skip the two on-screen error notifications.
				Logger.LogException(ex, "BackupDefinitions.cs: Initialize");
				Logger.LogWarn("TERMINATING PR: Please fix your configuration files and try again.");
				return false;
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, "BackupDefinitions.cs: Initialize");
				Logger.LogWarn("TERMINATING PR: Please fix your configuration files and try again.");

				BasicUI.DisplayErrorNotification("Failed to load your backup configs which is likely caused by ~r~invalid~s~ content and/or syntax, or typos (case-sensitive!).");
				BasicUI.DisplayErrorNotification("Try checking the log ~y~yourself first~s~. Only then contact us on Discord with your XMLs if you need further help.");

				return false;
			}
		}

		/// <summary>
		/// Gets its result in three steps. It hashes the game name of the zone at the position and
		/// looks for a custom region of this backup type covering that hash; on a match it sets
		/// customName and picks from that region. Otherwise it picks from the county distribution.
		/// It returns null, with customName null, when the type is unknown or neither table covers
		/// the spot.
		/// </summary>
		internal static BackupVehicleDivision GetLocalBackupVariation(string backupType, Vector3 position, out string customName)
		{
			customName = null;
			WorldZone worldZone = Functions.GetZoneAtPosition(position);

			// Uses the same hashing as ReadCustomDefinitionsOfUnit applies to configured zone
			// names, so the keys match.
			uint zoneHash = Game.GetHashKey(worldZone.GameName);
			if (BackupUnitsByZone.TryGetValue(backupType, out Dictionary<uint, BackupVehicleDivisionCustomDistribution> customMappings)
				&& customMappings.TryGetValue(zoneHash, out BackupVehicleDivisionCustomDistribution customDistribution))
			{
				customName = customDistribution.Name;
				return customDistribution.Random();
			}

			if (BackupUnitsByCounty.TryGetValue(backupType, out Dictionary<EWorldZoneCounty, BackupVehicleDivisionDistribution> mappings))
			{
				// The mapping model has no Zancudo field, so the county table never holds a
				// Zancudo key; positions there use the Los Santos city divisions instead.
				EWorldZoneCounty county = worldZone.County == EWorldZoneCounty.Zancudo ? EWorldZoneCounty.LosSantos : worldZone.County;
				if (mappings.TryGetValue(county, out BackupVehicleDivisionDistribution vehicleDistribution))
				{
					return vehicleDistribution.Random();
				}
			}

			return null;
		}

		/// <summary>
		/// A special unit whose county arrays and custom regions were all empty is in
		/// SpecialBackupUnitsByName but in neither table, so this returns false for it.
		/// </summary>
		internal static bool HasBackupType(string backupType)
		{
			return BackupUnitsByZone.ContainsKey(backupType)
				|| BackupUnitsByCounty.ContainsKey(backupType);
		}

		/// <summary>
		/// Unlike ClearReadings, this leaves SpecialBackupUnitsByName and SpecialBackupUnits
		/// untouched.
		/// </summary>
		internal static void Clear()
		{
			BackupUnitsByCounty.Clear();
			BackupUnitsByZone.Clear();
			Logger.LogDebug("Backup Definitions: Cleared.");
		}

		private static void LoadDefaultDefinitions()
		{
			if (!UBConverter.TryConvertUBToPR(DPath, out BackupDefaultDefinitions definitions))
			{
				XMLParser<BackupDefaultDefinitions> parser = new(DPath);
				definitions = parser.DeserializeXML();
			}

			// nameof makes each backup type key equal to the field name, e.g. "LocalPatrol", which
			// is the string GetLocalBackupVariation and HasBackupType expect.
			ReadDefaultDefinitionsOfUnit(nameof(definitions.LocalPatrol), definitions.LocalPatrol);
			ReadDefaultDefinitionsOfUnit(nameof(definitions.LocalFemalePatrol), definitions.LocalFemalePatrol);

			ReadDefaultDefinitionsOfUnit(nameof(definitions.StatePatrol), definitions.StatePatrol);
			ReadDefaultDefinitionsOfUnit(nameof(definitions.StateFemalePatrol), definitions.StateFemalePatrol);

			ReadDefaultDefinitionsOfUnit(nameof(definitions.LocalSWAT), definitions.LocalSWAT);
			ReadDefaultDefinitionsOfUnit(nameof(definitions.NooseSWAT), definitions.NooseSWAT);

			ReadDefaultDefinitionsOfUnit(nameof(definitions.LocalK9Patrol), definitions.LocalK9Patrol);
			ReadDefaultDefinitionsOfUnit(nameof(definitions.StateK9Patrol), definitions.StateK9Patrol);

			ReadDefaultDefinitionsOfUnit(nameof(definitions.LocalAir), definitions.LocalAir);
			ReadDefaultDefinitionsOfUnit(nameof(definitions.NooseAir), definitions.NooseAir);

			ReadDefaultDefinitionsOfUnit(nameof(definitions.PoliceTransport), definitions.PoliceTransport);

			ReadDefaultDefinitionsOfUnit(nameof(definitions.Ambulance), definitions.Ambulance);
			ReadDefaultDefinitionsOfUnit(nameof(definitions.FireDepartment), definitions.FireDepartment);
			ReadDefaultDefinitionsOfUnit(nameof(definitions.Coroner), definitions.Coroner);

			ReadDefaultDefinitionsOfUnit(nameof(definitions.SmallTowTruck), definitions.SmallTowTruck);
			ReadDefaultDefinitionsOfUnit(nameof(definitions.LargeTowTruck), definitions.LargeTowTruck);
			ReadDefaultDefinitionsOfUnit(nameof(definitions.FlatbedTowTruck), definitions.FlatbedTowTruck);

			ReadDefaultDefinitionsOfUnit(nameof(definitions.AnimalControl), definitions.AnimalControl);
		}

		/// <summary>
		/// Uses the same type keys as the default file, but fills the zone table, which
		/// GetLocalBackupVariation consults before the county table.
		/// </summary>
		private static void LoadCustomDefinitions()
		{
			if (!UBConverter.TryConvertUBToPR(CPath, out BackupCustomDefinitions definitions))
			{
				XMLParser<BackupCustomDefinitions> parser = new(CPath);
				definitions = parser.DeserializeXML();
			}

			ReadCustomDefinitionsOfUnit(nameof(definitions.LocalPatrol), definitions.LocalPatrol);
			ReadCustomDefinitionsOfUnit(nameof(definitions.LocalFemalePatrol), definitions.LocalFemalePatrol);

			ReadCustomDefinitionsOfUnit(nameof(definitions.StatePatrol), definitions.StatePatrol);
			ReadCustomDefinitionsOfUnit(nameof(definitions.StateFemalePatrol), definitions.StateFemalePatrol);

			ReadCustomDefinitionsOfUnit(nameof(definitions.LocalSWAT), definitions.LocalSWAT);
			ReadCustomDefinitionsOfUnit(nameof(definitions.NooseSWAT), definitions.NooseSWAT);

			ReadCustomDefinitionsOfUnit(nameof(definitions.LocalK9Patrol), definitions.LocalK9Patrol);
			ReadCustomDefinitionsOfUnit(nameof(definitions.StateK9Patrol), definitions.StateK9Patrol);

			ReadCustomDefinitionsOfUnit(nameof(definitions.LocalAir), definitions.LocalAir);
			ReadCustomDefinitionsOfUnit(nameof(definitions.NooseAir), definitions.NooseAir);

			ReadCustomDefinitionsOfUnit(nameof(definitions.PoliceTransport), definitions.PoliceTransport);

			ReadCustomDefinitionsOfUnit(nameof(definitions.Ambulance), definitions.Ambulance);
			ReadCustomDefinitionsOfUnit(nameof(definitions.FireDepartment), definitions.FireDepartment);
			ReadCustomDefinitionsOfUnit(nameof(definitions.Coroner), definitions.Coroner);

			ReadCustomDefinitionsOfUnit(nameof(definitions.SmallTowTruck), definitions.SmallTowTruck);
			ReadCustomDefinitionsOfUnit(nameof(definitions.LargeTowTruck), definitions.LargeTowTruck);
			ReadCustomDefinitionsOfUnit(nameof(definitions.FlatbedTowTruck), definitions.FlatbedTowTruck);

			ReadCustomDefinitionsOfUnit(nameof(definitions.AnimalControl), definitions.AnimalControl);
		}

		private static void LoadSpecialUnitDefinitions()
		{
			// When conversion succeeds, the out argument assigns SpecialBackupUnits directly.
			if (!UBConverter.TryConvertUBToPR(SPath, out SpecialBackupUnits))
			{
				XMLParser<BackupSpecialUnitDefinitions> parser = new(SPath);
				SpecialBackupUnits = parser.DeserializeXML();
			}

			// A file with no SpecialUnit elements leaves the array null; replacing it with an
			// empty array makes the loop run zero times.
			SpecialBackupUnits.SpecialUnits ??= Array.Empty<BackupSpecialUnitDefinition>();
			foreach (BackupSpecialUnitDefinition definition in SpecialBackupUnits.SpecialUnits)

			{
				// The definition itself is passed as the county mapping because it derives from
				// BackupVehicleDivisionMapping.
				ReadDefaultDefinitionsOfUnit(definition.Name, definition, SpecialUnitLog);
				ReadCustomDefinitionsOfUnit(definition.Name, definition.CustomMappings, SpecialUnitLog);

				// Added only after both reads succeed, so a throw in either read leaves this name
				// out of the index.
				SpecialBackupUnitsByName.Add(definition.Name, definition);
			}
		}

		/// <summary>
		/// Builds one distribution per county that has a non-empty division array and stores the
		/// set under unitName only if at least one county qualifies. The debug line logs the county
		/// count and total division count; for example, two counties with 3 and 1 divisions logs
		/// "(2 | 4)". A null or fully empty mapping only warns and leaves any existing entry for
		/// unitName in place.
		/// </summary>
		private static void ReadDefaultDefinitionsOfUnit(string unitName, BackupVehicleDivisionMapping mapping, string logPrefix = "BackupDefaultDefinitions")
		{
			Dictionary<EWorldZoneCounty, BackupVehicleDivisionDistribution> countyDistributions = [];

			if (mapping == null)
			{
				Logger.LogWarn($"{logPrefix}: '{unitName}' was null.");
				return;
			}

			// Every enum value is visited. Values without a case below, such as Zancudo, leave
			// vehicleDivisions null and are skipped.
			EWorldZoneCounty[] counties = EnumHelper.ToArray<EWorldZoneCounty>();
			foreach (EWorldZoneCounty county in counties)
			{
				BackupVehicleDivision[] vehicleDivisions = null;
				switch (county)
				{
					// note: Zancudo has no mapping, and is translated to LosSantos.
					case EWorldZoneCounty.LosSantos:
						vehicleDivisions = mapping.LosSantosCity;
						break;
					case EWorldZoneCounty.LosSantosCounty:
						vehicleDivisions = mapping.LosSantosCounty;
						break;
					case EWorldZoneCounty.BlaineCounty:
						vehicleDivisions = mapping.BlaineCounty;
						break;
					case EWorldZoneCounty.NorthYankton:
						vehicleDivisions = mapping.NorthYankton;
						break;
					case EWorldZoneCounty.CayoPerico:
						vehicleDivisions = mapping.CayoPerico;
						break;
				}

				if (!IsNullOrEmpty(vehicleDivisions))
				{
					countyDistributions[county] = new BackupVehicleDivisionDistribution(vehicleDivisions);
				}
			}

			if (countyDistributions.Count > 0)
			{
				BackupUnitsByCounty[unitName] = countyDistributions;
				Logger.LogDebug($"{logPrefix}: Loaded '{unitName}' ({countyDistributions.Count} | {countyDistributions.Sum(pair => pair.Value.Count)}).");
			}
			else
			{
				Logger.LogWarn($"{logPrefix}: '{unitName}' was empty.");
			}
		}

		/// <summary>
		/// Null or empty mappings return silently, since custom regions are optional. Each region
		/// with both divisions and zones becomes one distribution, shared by every zone hash it
		/// lists.
		/// </summary>
		private static void ReadCustomDefinitionsOfUnit(string unitName, BackupVehicleDivisionCustomMapping[] mappings, string logPrefix = "BackupCustomDefinitions")
		{
			Dictionary<uint, BackupVehicleDivisionCustomDistribution> zoneDistributions = [];

			if (IsNullOrEmpty(mappings))
			{
				return;
			}

			foreach (BackupVehicleDivisionCustomMapping customMapping in mappings)
			{
				if (IsNullOrEmpty(customMapping.VehicleDivisions) || IsNullOrEmpty(customMapping.Zones))
				{
					Logger.LogWarn($"{logPrefix}: '{unitName}' had empty vehicle divisions or zones.");
					continue;
				}

				// One instance per region, so all zones of a region draw from the same weighted
				// list and report the same Name.
				BackupVehicleDivisionCustomDistribution distribution = new(customMapping);
				foreach (string zone in customMapping.Zones)
				{
					uint hash = Game.GetHashKey(zone);
					// Indexer assignment means that when two regions list the same zone, the later
					// region wins for that zone.
					zoneDistributions[hash] = distribution;
				}
			}

			if (zoneDistributions.Count > 0)
			{
				BackupUnitsByZone[unitName] = zoneDistributions;
				Logger.LogDebug($"{logPrefix}: Loaded '{unitName}' ({zoneDistributions.Count}).");
			}
		}

		private static void ClearReadings()
		{
			BackupUnitsByCounty.Clear();
			BackupUnitsByZone.Clear();

			SpecialBackupUnitsByName.Clear();
		}

		/// <summary>
		/// Arrays implement IList&lt;T&gt;, so the configuration arrays can be passed here
		/// directly.
		/// </summary>
		private static bool IsNullOrEmpty<T>(IList<T> collection)
		{
			return collection == null || collection.Count == 0;
		}
	}

	/// <summary>
	/// Root of the default and custom region files. A missing unit element deserializes as null,
	/// and ReadDefaultDefinitionsOfUnit logs a warning for it.
	/// </summary>
	[XmlRoot("PolicingRedefined", IsNullable = false)]
	public class BackupDefaultDefinitions
	{
		[XmlElement("LocalPatrol")]
		public BackupVehicleDivisionMapping LocalPatrol;

		[XmlElement("LocalFemalePatrol")]
		public BackupVehicleDivisionMapping LocalFemalePatrol;

		[XmlElement("StatePatrol")]
		public BackupVehicleDivisionMapping StatePatrol;

		[XmlElement("StateFemalePatrol")]
		public BackupVehicleDivisionMapping StateFemalePatrol;

		[XmlElement("LocalSWAT")]
		public BackupVehicleDivisionMapping LocalSWAT;

		[XmlElement("NooseSWAT")]
		public BackupVehicleDivisionMapping NooseSWAT;

		[XmlElement("LocalK9Patrol")]
		public BackupVehicleDivisionMapping LocalK9Patrol;

		[XmlElement("StateK9Patrol")]
		public BackupVehicleDivisionMapping StateK9Patrol;

		[XmlElement("LocalAir")]
		public BackupVehicleDivisionMapping LocalAir;

		[XmlElement("NooseAir")]
		public BackupVehicleDivisionMapping NooseAir;

		[XmlElement("PoliceTransport")]
		public BackupVehicleDivisionMapping PoliceTransport;

		[XmlElement("Ambulance")]
		public BackupVehicleDivisionMapping Ambulance;

		[XmlElement("FireDepartment")]
		public BackupVehicleDivisionMapping FireDepartment;

		[XmlElement("Coroner")]
		public BackupVehicleDivisionMapping Coroner;

		[XmlElement("SmallTowTruck")]
		public BackupVehicleDivisionMapping SmallTowTruck;

		[XmlElement("LargeTowTruck")]
		public BackupVehicleDivisionMapping LargeTowTruck;

		[XmlElement("FlatbedTowTruck")]
		public BackupVehicleDivisionMapping FlatbedTowTruck;

		[XmlElement("AnimalControl")]
		public BackupVehicleDivisionMapping AnimalControl;
	}

	/// <summary>
	/// Holds one wrapper element per county, each holding VehicleDivision items. A missing or empty
	/// wrapper is skipped by ReadDefaultDefinitionsOfUnit.
	/// </summary>
	public class BackupVehicleDivisionMapping
	{
		[XmlArray("LosSantosCity")]
		[XmlArrayItem("VehicleDivision")]
		public BackupVehicleDivision[] LosSantosCity;

		[XmlArray("LosSantosCounty")]
		[XmlArrayItem("VehicleDivision")]
		public BackupVehicleDivision[] LosSantosCounty;

		[XmlArray("BlaineCounty")]
		[XmlArrayItem("VehicleDivision")]
		public BackupVehicleDivision[] BlaineCounty;

		[XmlArray("NorthYankton")]
		[XmlArrayItem("VehicleDivision")]
		public BackupVehicleDivision[] NorthYankton;

		[XmlArray("CayoPerico")]
		[XmlArrayItem("VehicleDivision")]
		public BackupVehicleDivision[] CayoPerico;
	}

	/// <summary>
	/// Turns a non-empty division array into a weighted list used for random selection. Callers in
	/// this class only construct it after checking the array is not null or empty.
	/// </summary>
	internal sealed class BackupVehicleDivisionDistribution
	{
		private readonly WeightedList<BackupVehicleDivision> _weightedList;

		internal int Count => _weightedList.Count;

		internal BackupVehicleDivisionDistribution(BackupVehicleDivision[] mapping)
		{
			int count = mapping.Length;

			// -1 means the configured Chance values are used as weights.
			int commonChance = -1;
			int settingsChance = mapping.Sum(vehicleDivision => vehicleDivision.Chance);
			// Only when every chance sums to zero are equal weights assigned, by integer division;
			// for example, 3 divisions with chance 0 get weight 100 / 3 = 33 each.
			if (settingsChance == 0)
			{
				commonChance = 100 / count;
			}

			WeightedListItem<BackupVehicleDivision>[] items = new WeightedListItem<BackupVehicleDivision>[count];
			for (int i = 0; i < count; i++)
			{
				BackupVehicleDivision division = mapping[i];
				// Each division is finished here, when its distribution is built, so any division
				// Random can return has already completed initialization.
				division.Finish(); // finish init.

				WeightedListItem<BackupVehicleDivision> newItem = new(division, commonChance == -1 ? division.Chance : commonChance);
				items[i] = newItem;
			}

			_weightedList = new WeightedList<BackupVehicleDivision>(items, null);
		}

		/// <summary>
		/// Delegates the weighted pick to the list built in the constructor.
		/// </summary>
		internal BackupVehicleDivision Random()
		{
			return _weightedList.Next();
		}
	}

	/// <summary>
	/// Root of the special units file, holding repeated SpecialUnit elements directly under it.
	/// </summary>
	[XmlRoot("PolicingRedefined", IsNullable = false)]
	public class BackupSpecialUnitDefinitions
	{
		[XmlElement("SpecialUnit")]
		public BackupSpecialUnitDefinition[] SpecialUnits;
	}

	/// <summary>
	/// A special unit carries its own county division arrays through inheritance, plus optional
	/// custom regions and attribute flags read from the SpecialUnit element.
	/// </summary>
	public sealed class BackupSpecialUnitDefinition : BackupVehicleDivisionMapping
	{
		[XmlAttribute("role")]
		public string Role = RolePolice;

		[XmlAttribute("name")]
		public string Name;

		[XmlAttribute("code_1")]
		public bool IsCode1;

		[XmlAttribute("code_2")]
		public bool IsCode2;

		[XmlAttribute("code_3")]
		public bool IsCode3;

		[XmlAttribute("pursuit")]
		public bool IsPursuit;

		[XmlAttribute("traffic_stop")]
		public bool IsTrafficStop;

		[XmlAttribute("felony_stop")]
		public bool IsFelonyStop;

		[XmlAttribute("has_k9")]
		public bool HasK9;

		[XmlArray("CustomRegions")]
		[XmlArrayItem("CustomRegion")]
		public BackupVehicleDivisionCustomMapping[] CustomMappings;

		/// <summary>
		/// These follow XmlSerializer's member-name-plus-Specified convention, so on serialization
		/// each flag attribute is written only when it is true.
		/// </summary>
		[XmlIgnore]
		public bool IsCode1Specified => IsCode1;

		[XmlIgnore]
		public bool IsCode2Specified => IsCode2;

		[XmlIgnore]
		public bool IsCode3Specified => IsCode3;

		[XmlIgnore]
		public bool IsPursuitSpecified => IsPursuit;

		[XmlIgnore]
		public bool IsTrafficStopSpecified => IsTrafficStop;

		[XmlIgnore]
		public bool IsFelonyStopSpecified => IsFelonyStop;

		[XmlIgnore]
		public bool HasK9Specified => HasK9;

		/// <summary>
		/// Values expected in the role attribute; RolePolice is the default for Role.
		/// </summary>
		internal const string RolePolice = "cop";
		internal const string RoleSWAT = "swat";
		internal const string RoleEMS = "medic";
		internal const string RoleFire = "firefighter";
	}
}
