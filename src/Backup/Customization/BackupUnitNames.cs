/*
 * Reads lists of unit names from an XML file into a map keyed by list id, then hands out names
 * from those lists so that no two live units share one. It tracks names already handed out in a
 * shared set. Initialize must run before GetCustomName, ReleaseCustomName frees a name for reuse,
 * and Clear empties both the lists and that set.
 */
using System.Collections.Generic;
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.IO;
using PolicingRedefined.Engine.Utility.Extensions;
using System.Xml.Serialization;

namespace PolicingRedefined.Backup.Customization
{
	/// <summary>
	/// Provides custom names for backup personnel.
	/// </summary>
	internal static class BackupUnitNames
	{
		private static readonly Dictionary<string, CustomNameList> CustomNames = new Dictionary<string, CustomNameList>();
		private static readonly HashSet<string> NamesInUse = new HashSet<string>();

		internal static void Initialize()
		{
			var parser = new XMLParser<CustomUnitNames>("plugins/LSPDFR/PolicingRedefined/Backup/CustomUnitNames.xml");
			CustomUnitNames definitions = parser.DeserializeXML();
			
			if (definitions.Items != null)
			{
				foreach (CustomNameList customName in definitions.Items)
				{
					// Dictionary.Add throws on a repeated id, so two lists sharing an id stop the
					// load.
					CustomNames.Add(customName.Id, customName);
				}
			}
			
			Logger.LogDebug($"BackupUnitNames: Registered {CustomNames.Count} custom unit name(s).");
		}

		/// <summary>
		/// Fetches a custom name, if available. We don't want the same name twice.
		/// </summary>
		internal static string GetCustomName(BackupVehicleDivision division, string defaultName, int id)
		{
			// With no list, or an unknown list id, the result is the default name plus the id,
			// e.g. "Adam" and 7 give "Adam-7".
			if (string.IsNullOrEmpty(division?.NameListId) || !CustomNames.TryGetValue(division.NameListId, out CustomNameList customName))
			{
				return $"{defaultName}-{id}";
			}
			
			var choices = new List<string>();

			foreach (string name in customName.Names)
			{
				if (!NamesInUse.Contains(name))
				{
					choices.Add(name);
				}
			}

			if (choices.Count == 0)
			{
				// When every name is taken, a random one gets the id suffix instead and is not
				// recorded, so it stays distinguishable.
				return $"{customName.Names.Random()}-{id}";
			}
			
			string chosenName = choices.Random();
			// Only bare names are recorded, so only these need ReleaseCustomName.
			NamesInUse.Add(chosenName);

			return chosenName;
		}

		/// <summary>
		/// Clears up a custom name after the unit is deleted.
		/// </summary>
		internal static void ReleaseCustomName(string name)
		{
			NamesInUse.Remove(name);
		}

		internal static void Clear()
		{
			CustomNames.Clear();
			NamesInUse.Clear();

			Logger.LogDebug("BackupUnitNames: Cleared.");
		}
	}

	[XmlRoot(IsNullable = false)]
	public class CustomUnitNames
	{
		[XmlElement("CustomNameList")]
		public CustomNameList[] Items;
	}

	public sealed class CustomNameList
	{
		[XmlAttribute("id")]
		public string Id;

		[XmlElement("Name")]
		public string[] Names;
	}
}
