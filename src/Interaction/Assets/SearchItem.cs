/*
 * Models the items found when searching peds or vehicles, with firearm, weapon and drug kinds
 * derived from SearchItem, built either by XmlSerializer or by the runtime constructors.
 * XML-loaded items come through the parameterless constructors and are then finished by
 * DeserializeSearchItems: it colours each value, lets the subclass normalise its own fields
 * through Deserialize, settles the location and adds the item to a weighted list by its Chance.
 * Runtime constructors bind the item to a ped or vehicle and cache a display name for it. Clone
 * builds the same runtime type and copies base fields, then lets each subclass copy its own
 * through CloneThis.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;

using Rage;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Hooking;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Engine.Utility.Resources;
using PolicingRedefined.Settings;

using LSPD_First_Response.Engine.Scripting.Entities;

namespace PolicingRedefined.Interaction.Assets;

/// <summary>
/// Represents a generic search item based on various categories, properties and methods, which is
/// used for different game aspects such as vehicle searches or prisoner searches.
/// </summary>
[XmlInclude(typeof(FirearmItem))]
[XmlInclude(typeof(WeaponItem))]
[XmlInclude(typeof(DrugItem))]
[XmlType("Item")]
public class SearchItem : ICloneable
{
	/// <summary>
	/// Stays empty until Initialize fills it from the settings.
	/// </summary>
	internal static readonly WeightedList<EItemColor> WeightedColors = new(null);

	/// <summary>
	/// Clears the list before adding, so calling this again after settings change replaces the
	/// three colour weights instead of stacking duplicates.
	/// </summary>
	internal static void Initialize()
	{
		WeightedColors.Clear();
		WeightedColors.Add(EItemColor.Green, PRSettingsHolder.ISettings.SearchItemGreenChance);
		WeightedColors.Add(EItemColor.Yellow, PRSettingsHolder.ISettings.SearchItemYellowChance);
		WeightedColors.Add(EItemColor.Red, PRSettingsHolder.ISettings.SearchItemRedChance);
	}

	#region Fields, Properties and Constructors.

	[XmlText] public string Value;                               // The text value on SearchItem XML schema.
	/// <summary>
	/// The integer value of Chance becomes the item's weight in DeserializeSearchItems.
	/// </summary>
	[XmlAttribute("Chance")] public EItemChance Chance = EItemChance.Normal;
	/// <summary>
	/// Anywhere is a placeholder that ChangeItemLocationFromAnywhere swaps for a concrete location
	/// once the item is tied to a vehicle.
	/// </summary>
	[XmlAttribute("ItemLocation")] public EItemLocation Location = EItemLocation.Anywhere;

	/// <summary>
	/// The entity on which this SearchItem was found on.
	/// </summary>
	/// <remarks>
	/// This can be the same as <see cref="FoundOnPed"/> or <see cref="FoundInVehicle"/>,
	/// depending on the source of this search item, when generating the said search item.
	/// </remarks>
	[XmlIgnore] internal Entity FoundOn { get; private set; }
	/// <summary>
	/// The as-casts return null when FoundOn is null or the other entity type.
	/// </summary>
	[XmlIgnore] internal Ped FoundOnPed => FoundOn as Ped;
	[XmlIgnore] internal Vehicle FoundInVehicle => FoundOn as Vehicle;
	[XmlIgnore] private string _foundName;
	/// <summary>
	/// XML-loaded items never run SetFoundName in a constructor, so the name is computed on first
	/// read here.
	/// </summary>
	[XmlIgnore] internal string FoundOnName
	{
		get
		{
			if (_foundName == null)
			{
				SetFoundName();
			}
			return _foundName;
		}
	}

	internal SearchItem() { }

	public SearchItem(string item, Ped foundOn, EItemChance chance = EItemChance.Normal)
	{
		Value = item;
		Chance = chance;
		// Ped items have no location inside a vehicle, so it is forced to None.
		Location = EItemLocation.None;
		FoundOn = foundOn;
		SetFoundName();
	}

	public SearchItem(string item, EItemLocation itemLocation, Vehicle foundIn, EItemChance chance = EItemChance.Normal)
	{
		Value = item;
		Chance = chance;
		Location = itemLocation;
		FoundOn = foundIn;
		// Unlike SetFoundInVehicle, this constructor keeps an Anywhere location as passed.
		SetFoundName();
	}

	#endregion

	internal void SetFoundOnPed(Ped ped)
	{
		FoundOn = ped;
		SetFoundName();
	}

	internal void SetFoundInVehicle(Vehicle vehicle)
	{
		FoundOn = vehicle;
		SetFoundName();
		// Runs after FoundOn is set, so an XML item attached to a vehicle gets a concrete
		// location.
		ChangeItemLocationFromAnywhere(this);
	}

	private void SetFoundName()
	{
		// The name is taken once, at binding time: an existing ped gives its persona's full name,
		// an existing vehicle gives "model (plate)", and a null or deleted entity gives the
		// not-applicable text. Later changes to the entity do not update it.
		_foundName = FoundOn switch
		{
			Ped pedOwner when pedOwner.Exists() => LSPD_First_Response.Mod.API.Functions.GetPersonaForPed(FoundOnPed).FullName,
			Vehicle vehicle when vehicle.Exists() => $"{MemoryHooking.GetVehicleModelName(FoundInVehicle)} ({FoundInVehicle.LicensePlate})",
			_ => PRSettingsHolder.LSettings.NotApplicable
		};
	}

	#region Overridden methods

	private protected virtual void Deserialize() { }                       // Can be used on derived classes.
	private protected virtual void CloneThis(SearchItem clone) { }         // Can be used on derived classes.

	public object Clone()
	{
		// Creates an instance of the runtime type (FirearmItem, WeaponItem, DrugItem or
		// SearchItem) through its non-public parameterless constructor, so no game entity lookups
		// or random rolls run for the copy.
		var clone = (SearchItem)Activator.CreateInstance(GetType(), BindingFlags.NonPublic | BindingFlags.Instance,
		   null, null, null);

		clone.Chance = Chance;
		clone.Location = Location;
		clone.Value = Value;
		// The entity reference itself is shared, and the cached name is carried over rather than
		// recomputed.
		clone.FoundOn = FoundOn;
		clone._foundName = _foundName;

		// Subclass fields are copied last, after the base fields are in place.
		CloneThis(clone);

		return clone;
	}

	public override string ToString() => Value + " " + Location + " " + Chance + " %";

	#endregion

	#region Static methods

	/// <summary>
	/// Deserializes all search items in given array and adds to the passed weighted search item list.
	/// </summary>
	/// <param name="array"><see cref="SearchItem"/> array.</param>
	/// <param name="items">Weighted list of search items.</param>
	/// <param name="isVehicleSearchItem">Whether the passed search items array is a vehicle search item.</param>
	/// <param name="color">Text prefix color. Example: if <c>green</c>, then, <c>~g~</c> along with <c>~s~</c> as a suffix.</param>
	internal static void DeserializeSearchItems(SearchItem[] array, WeightedList<SearchItem> items, bool isVehicleSearchItem, string color)
	{
		foreach (var it in array)
		{
			// Example: with color "g", the value Knife becomes "~g~Knife~s~". Items are changed in
			// place, so passing the same array through twice wraps the value twice.
			it.Value = $"~{color}~{it.Value}~s~";

			// Runs before the location step, so subclasses normalise their own fields first.
			it.Deserialize();

			if (isVehicleSearchItem)
			{
				ChangeItemLocationFromAnywhere(it);
			}
			else
			{
				it.Location = EItemLocation.None; // Vehicle related only.
			}

			items.Add(it, (int)it.Chance);
		}
	}

	private static void ChangeItemLocationFromAnywhere(SearchItem item)
	{
		if (item.Location != EItemLocation.Anywhere)
		{
			return;
		}

		// Passes Anywhere and None as the exempt values, so a vehicle item ends up with a specific
		// spot.
		item.Location = EnumHelper.Random<EItemLocation>(
			EItemLocation.Anywhere, // Exempt.
			EItemLocation.None);    // Exempt.
	}

	#endregion
}

[XmlType("Firearm")]
public sealed class FirearmItem : SearchItem, IWeaponize
{
	private const string SnScratched = "SCRATCHED";

	/// <summary>
	/// Used when no state is passed to a constructor; the weights are 25 for Normal and 10 for
	/// ScratchedSN.
	/// </summary>
	private static readonly WeightedList<EFirearmState> WeightedFirearmStates = new(new()
	{
		new WeightedListItem<EFirearmState>(EFirearmState.Normal, 25),
		new WeightedListItem<EFirearmState>(EFirearmState.ScratchedSN, 10),
	});

	[XmlIgnore] private EFirearmState _firearmState = default;
	[XmlAttribute("IsStolen")] public bool IsStolen;
	[XmlIgnore] private string _weaponModelId = default;
	[XmlAttribute("IsVisible")] public bool IsVisible;
	[XmlIgnore] internal bool HasBeenAnalyzed;
	[XmlIgnore] internal bool IsUnregistered = default;
	[XmlIgnore] private string _firearmOwnerName = default;
	[XmlIgnore] private uint? _weaponModelHash = default;

	[XmlAttribute("FirearmState")]
	public EFirearmState FirearmState
	{
		get { return _firearmState; }
		set
		{
			// A new serial is made only when the state changes or no serial exists yet, so setting
			// the same state again keeps the serial. A scratched state always yields the fixed
			// SCRATCHED text, and any other state yields six random characters.
			if (_firearmState != value || string.IsNullOrEmpty(FirearmSn))
			{
				FirearmSn = value == EFirearmState.ScratchedSN ? SnScratched : StringHelper.Random(6);
			}
			_firearmState = value;
		}
	}

	[XmlAttribute("WeaponModelId")]
	public string WeaponModelId
	{
		get { return _weaponModelId; }
		set
		{
			// An empty id leaves any previously stored hash untouched, which lets FromGameFirearm
			// set a hash directly while the id stays empty.
			_weaponModelId = value;
			if (!string.IsNullOrEmpty(_weaponModelId))
			{
				_weaponModelHash = Game.GetHashKey(_weaponModelId);
			}
		}
	}
	[XmlIgnore] public string FirearmSn { get; private set; }
	/// <summary>
	/// Lazily fills the owner for XML-loaded items, whose parameterless constructor never calls
	/// SetFirearmOwnerName.
	/// </summary>
	[XmlIgnore] internal string OwnerName
	{
		get
		{
			if (_firearmOwnerName == null)
			{
				SetFirearmOwnerName();
			}
			return _firearmOwnerName;
		}
	}
	[XmlIgnore] public uint WeaponModelHash
	{
		get
		{
			if (_weaponModelHash.HasValue)
			{
				return _weaponModelHash.Value;
			}
			// With no id, assigning the default WEAPON_PISTOL fills the hash through the
			// WeaponModelId setter, so the Value read below has a value on both paths.
			if (string.IsNullOrEmpty(_weaponModelId))
			{
				WeaponModelId = "WEAPON_PISTOL";
			}
			else
			{
				_weaponModelHash = Game.GetHashKey(WeaponModelId);
			}
			return _weaponModelHash.Value;
		}
		internal set
		{
			_weaponModelHash = value;
		}
	}

	internal FirearmItem() { }

    public FirearmItem(
		string item, Ped foundOn, bool isStolen, string weaponModelId,
		bool isVisible = false, EFirearmState? state = null, EItemChance chance = EItemChance.Normal)
			: base(item, foundOn, chance)
	{
		// State and IsStolen are assigned before SetFirearmOwnerName because the owner rules read
		// both.
		FirearmState = state ?? WeightedFirearmStates.Next();
		IsStolen = isStolen;
		WeaponModelId = weaponModelId;
		IsVisible = isVisible;
		SetFirearmOwnerName();
	}

	public FirearmItem(
		string item, EItemLocation itemLocation, Vehicle foundIn, bool isStolen, string weaponModelId,
		bool isVisible = false, EFirearmState? state = null, EItemChance chance = EItemChance.Normal)
			: base(item, itemLocation, foundIn, chance)
	{
		FirearmState = state ?? WeightedFirearmStates.Next();
		IsStolen = isStolen;
		WeaponModelId = weaponModelId;
		IsVisible = isVisible;
		SetFirearmOwnerName();
	}

	public FirearmItem(
		string item, Pickup pickup, bool isStolen, string weaponModelId,
		bool isVisible = false, EFirearmState? state = null, EItemChance chance = EItemChance.Normal)
			: base(item, pickup?.LastOwner, chance)
	{
		FirearmState = state ?? WeightedFirearmStates.Next();
		IsStolen = isStolen;
		WeaponModelId = weaponModelId;
		IsVisible = isVisible;
		SetFirearmOwnerName();
	}

	/// <summary>
	/// Checks run in a fixed order. Stolen gives a random name, a scratched serial gives not
	/// applicable, and an unregistered roll sets IsUnregistered with not applicable. Otherwise the
	/// name is the carrier ped's persona, or a random name when the item is not on an existing ped.
	/// IsUnregistered is only ever set to true here.
	/// </summary>
	private void SetFirearmOwnerName()
	{
		if (IsStolen)
		{
			_firearmOwnerName = PersonaHelper.GetRandomFullName();
			return;
		}

		if (FirearmState == EFirearmState.ScratchedSN)
		{
			_firearmOwnerName = PRSettingsHolder.LSettings.NotApplicable;
			return;
		}

		if (Helper.GetRandomChance(PRSettingsHolder.ISettings.SearchItemWeaponUnregistered))
		{
			IsUnregistered = true;
			_firearmOwnerName = PRSettingsHolder.LSettings.NotApplicable;
		}
		else
		{
			_firearmOwnerName = FoundOn is Ped ped && ped.Exists() ? LSPD_First_Response.Mod.API.Functions.GetPersonaForPed(FoundOnPed).FullName : PersonaHelper.GetRandomFullName();
		}
	}

	/// <summary>
	/// Stolen takes precedence over unregistered; both show in red, and any other firearm shows as
	/// valid in green.
	/// </summary>
	internal string GetFirearmStatusString() => IsStolen ? "~r~" + PRSettingsHolder.LSettings.Stolen + "~s~"
		: IsUnregistered ? "~r~" + PRSettingsHolder.LSettings.Unregistered + "~s~"
		: "~g~" + PRSettingsHolder.LSettings.Valid + "~s~";

	#region Overridden methods

	private protected override void Deserialize()
	{
		if (string.IsNullOrEmpty(WeaponModelId))
		{
			return;
		}

		// Each assignment goes through the setter, so the hash follows the final id. Example:
		// "pistol" becomes "PISTOL", then "WEAPON_PISTOL".
		WeaponModelId = WeaponModelId.ToUpper();
		if (!WeaponModelId.StartsWith("WEAPON_")) // if to avoid errors.
		{
			WeaponModelId = "WEAPON_" + WeaponModelId;
		}
	}

	private protected override void CloneThis(SearchItem clone)
	{
		base.CloneThis(clone);
		var clonefrm = (FirearmItem)clone;

		// FirearmSn is copied after FirearmState because the state setter can generate a fresh
		// serial on the clone, which this overwrite then replaces.
		clonefrm.FirearmState = FirearmState;
		clonefrm.IsStolen = IsStolen;
		// The hash is copied after the id because the id setter recomputes it. This order keeps a
		// hash that was set directly while the id is empty.
		clonefrm.WeaponModelId = WeaponModelId;
		clonefrm.IsVisible = IsVisible;
		clonefrm.HasBeenAnalyzed = HasBeenAnalyzed;
		clonefrm.IsUnregistered = IsUnregistered;
		clonefrm.FirearmSn = FirearmSn;
		clonefrm._firearmOwnerName = _firearmOwnerName;
		clonefrm._weaponModelHash = _weaponModelHash;
	}

	public override string ToString() => Value + " " + FirearmState + " " + FirearmSn + " " + IsStolen + " " + Location + " " + Chance + " %";

	#endregion
	#region Static methods

	internal static FirearmItem FromGameFirearm(Ped ped, uint weaponModelHash, bool isVisible = false)
	{
		string value = '~' + "r~" + WeaponHelper.GetWeaponName(weaponModelHash) + '~' + "s~";
		bool isStolen = Helper.GetRandomChance(PRSettingsHolder.ISettings.SearchItemWeaponStolen);
		// The empty id leaves the hash unset in the constructor, and the object initializer then
		// assigns the game's hash after construction.
		return new FirearmItem(value, ped, isStolen, "", isVisible) { WeaponModelHash = weaponModelHash };
	}

	#endregion
}

[XmlType("Weapon")]
public sealed class WeaponItem : SearchItem, IWeaponize
{
	[XmlIgnore] private string _weaponModelId = default;
	[XmlAttribute("WeaponModelId")]
	public string WeaponModelId
	{
		get { return _weaponModelId; }
		set
		{
			_weaponModelId = value;
			if (!string.IsNullOrEmpty(_weaponModelId))
			{
				_weaponModelHash = Game.GetHashKey(_weaponModelId);
			}
		}
	}
	[XmlIgnore] private uint? _weaponModelHash = default;
	[XmlIgnore] public uint WeaponModelHash
	{
		get
		{
			if (_weaponModelHash.HasValue)
			{
				return _weaponModelHash.Value;
			}
			// Mirrors FirearmItem, but defaults to WEAPON_KNIFE when no id is given.
			if (string.IsNullOrEmpty(WeaponModelId))
			{
				WeaponModelId = "WEAPON_KNIFE";
			}
			else
			{
				_weaponModelHash = Game.GetHashKey(WeaponModelId);
			}
			return _weaponModelHash.Value;
		}
		internal set
		{
			_weaponModelHash = value;
		}
	}

	internal WeaponItem() { }

	public WeaponItem(string item, Ped foundOn, string weaponModelId, EItemChance chance = EItemChance.Normal) : base(item, foundOn, chance)
	{
		WeaponModelId = weaponModelId;
	}

	public WeaponItem(string item, EItemLocation itemLocation, Vehicle foundIn, string weaponModelId, EItemChance chance = EItemChance.Normal)
		: base(item, itemLocation, foundIn, chance)
	{
		WeaponModelId = weaponModelId;
	}

	public WeaponItem(string item, Pickup pickup, string weaponModelId, EItemChance chance = EItemChance.Normal)
		: base(item, pickup?.LastOwner, chance)
	{
		WeaponModelId = weaponModelId;
	}

    #region Overridden methods

    /// <summary>
    /// Same normalisation as FirearmItem, for example "knife" becoming "WEAPON_KNIFE"; an empty id
    /// is left alone, so the hash falls back to its default on first read.
    /// </summary>
    private protected override void Deserialize()
	{
		if (string.IsNullOrEmpty(WeaponModelId))
		{
			return;
		}

		WeaponModelId = WeaponModelId.ToUpper();
		if (!WeaponModelId.StartsWith("WEAPON_")) // if to avoid errors.
		{
			WeaponModelId = "WEAPON_" + WeaponModelId;
		}
	}

	private protected override void CloneThis(SearchItem clone)
	{
		base.CloneThis(clone);
		var cloneweapon = (WeaponItem)clone;
		// Id first, then hash, so a directly set hash survives the setter's recomputation.
		cloneweapon.WeaponModelId = WeaponModelId;
		cloneweapon._weaponModelHash = _weaponModelHash;
	}

	#endregion
	#region Static methods

	internal static WeaponItem FromGameWeapon(Ped ped, uint weaponModelHash)
	{
		string value = '~' + "r~" + WeaponHelper.GetWeaponName(weaponModelHash) + '~' + "s~";
		// As in FromGameFirearm, the red-coloured weapon name is the value and the hash is
		// assigned after construction while the id stays empty.
		return new WeaponItem(value, ped, "") { WeaponModelHash = weaponModelHash };
	}

	#endregion
}

[XmlType("Drug")]
public sealed class DrugItem : SearchItem
{
	[XmlAttribute("DrugType")]
	public EDrugType DrugType;
	[XmlIgnore]
	internal bool HasBeenAnalyzed;

	/// <summary>
	/// Used by XmlSerializer; unlike the public constructors, it does not reject EDrugType.None.
	/// </summary>
	internal DrugItem() { }

	public DrugItem(string item, Ped foundOn, EDrugType drugType, EItemChance chance = EItemChance.Normal) : base(item, foundOn, chance)
	{
		// None is refused with InvalidEnumArgumentException before the field is set.
		if (drugType == EDrugType.None)
		{
			throw new InvalidEnumArgumentException(nameof(drugType), (int)drugType, typeof(EDrugType));
		}
		DrugType = drugType;
	}

	public DrugItem(string item, EItemLocation itemLocation, Vehicle foundIn, EDrugType drugType, EItemChance chance = EItemChance.Normal)
		: base(item, itemLocation, foundIn, chance)
	{
		if (drugType == EDrugType.None)
		{
			throw new InvalidEnumArgumentException(nameof(drugType), (int)drugType, typeof(EDrugType));
		}
		DrugType = drugType;
	}

    #region Overridden methods

    private protected override void CloneThis(SearchItem clone)
	{
		base.CloneThis(clone);
		var clonedrug = (DrugItem)clone;

		clonedrug.DrugType = DrugType;
		// HasBeenAnalyzed is skipped by XML but kept across clones.
		clonedrug.HasBeenAnalyzed = HasBeenAnalyzed;
	}

	public override string ToString() => Value + " " + DrugType + " " + Location + " " + Chance + " %";

	#endregion
}
