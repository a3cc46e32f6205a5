/*
 * Loads officer loadouts from an XML file and gives the default loadout's weapons to the main
 * player. DeserializeLoadouts must run first so that Loadouts.Instance is set. CurrentLoadout then
 * picks the first loadout marked as default. GivePlayerLoadout and RefreshPatrolVehicleWeapons
 * both read its weapon list and split it by the vehicle-weapon flag: personal weapons go to the
 * player and vehicle weapons go to a shared list. The serialized classes use their field
 * initializers as defaults for attributes missing from the file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using PolicingRedefined.Engine.IO;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using Rage;

using LSPD_First_Response.Mod.API;

namespace PolicingRedefined.Interaction.Managers
{
    internal static class LoadoutManager
    {
        /// <summary>
        /// Evaluated on each access. IsDefaultLoadout defaults to true, so a loadout without that
        /// attribute counts as default; if several qualify, the first in file order wins, and if
        /// none do the result is null.
        /// </summary>
        internal static Loadout CurrentLoadout => Loadouts.Instance.AllLoadouts.FirstOrDefault(loadout => loadout.IsDefaultLoadout);

        /// <summary>
        /// Shared list holding only weapons flagged IsVehWeapon; it is rebuilt in place by
        /// RefreshPatrolVehicleWeapons.
        /// </summary>
        internal static readonly List<LoadoutWeapon> AllPatrolVehicleWeapons = new List<LoadoutWeapon>();

        internal static void RefreshPatrolVehicleWeapons()
        {
            // Cleared first so repeated refreshes do not add the same weapons again.
            AllPatrolVehicleWeapons.Clear();

            foreach (var loadoutWeapon in CurrentLoadout.LoadoutWeapons)
            {
                if (loadoutWeapon.IsVehWeapon)
                {
                    AllPatrolVehicleWeapons.Add(loadoutWeapon);
                }
            }
        }

        internal static void GivePlayerLoadout(bool clearInventory = true)
        {
            if (clearInventory)
            {
                // With clearInventory false, the loadout is added on top of the weapons the player
                // already has.
                Helper.MainPlayer.Inventory.Weapons.Clear();
            }

            foreach (var loadoutWeapon in CurrentLoadout.LoadoutWeapons)
            {
                if (!loadoutWeapon.IsVehWeapon)
                {
                    // Only non-vehicle weapons are given here. The ammo is cast to short, so
                    // values above 32767 wrap: for example, 40000 becomes -25536.
                    Helper.MainPlayer.Inventory.GiveNewWeapon(loadoutWeapon.WeaponHash, (short)loadoutWeapon.WeaponAmmo, false);

                    // The components element may be absent from the XML, which leaves the array
                    // null.
                    if (loadoutWeapon.WeaponComponents != null && loadoutWeapon.WeaponComponents.Length != 0)
                    {
                        foreach (var comp in loadoutWeapon.WeaponComponents)
                        {
                            NativeFunctions.GiveWeaponComponent(Helper.MainPlayer, loadoutWeapon.WeaponHash, comp.ComponentHash);
                        }
                    }

                    // -1, the field default, leaves the weapon's tint unchanged.
                    if (loadoutWeapon.WeaponTintIndex != -1)
                    {
                        NativeFunctions.SetWeaponTint(Helper.MainPlayer, loadoutWeapon.WeaponHash, loadoutWeapon.WeaponTintIndex);
                    }
                }
            }
        }
    }

    [XmlRoot("LoadoutsRoot", IsNullable = false)]
    public class Loadouts
    {
        [XmlIgnore]
        internal static Loadouts Instance { get; private set; }

        public Loadout[] AllLoadouts;

        internal Loadouts()
        {
        }

        internal static void DeserializeLoadouts()
        {
            // The relative path is resolved against the process working directory. Instance is
            // replaced each time this runs.
            var xmlParser = new XMLParser<Loadouts>("plugins/LSPDFR/PolicingRedefined/Loadouts.xml");
            Instance = xmlParser.DeserializeXML();
        }
    }

    public sealed class Loadout
    {
        [XmlAttribute("LoadoutName")]
        public string LoadoutName = "UNDEFINED";
        [XmlAttribute("IsDefaultLoadout")]
        public bool IsDefaultLoadout = true;
        public LoadoutWeapon[] LoadoutWeapons;

        internal Loadout()
        {
        }
    }

    public sealed class LoadoutWeapon
    {
        [XmlAttribute("WeaponDisplayName")]
        public string WeaponDisplayName = "INVALID";
        [XmlAttribute("WeaponHash")]
        public string WeaponHash = "WEAPON_UNARMED";
        [XmlAttribute("StartingAmmoCount")]
        public int WeaponAmmo = 150;
        [XmlAttribute("WeaponTintIndex")]
        public int WeaponTintIndex = -1;
        /// <summary>
        /// This flag decides whether a weapon goes to the player in GivePlayerLoadout or to
        /// AllPatrolVehicleWeapons.
        /// </summary>
        [XmlAttribute("IsVehicleWeapon")]
        public bool IsVehWeapon = false;
        [XmlAttribute("UseRackingAnimation")]
        public bool UseRackingAnimation = false;
		[XmlAttribute("WeaponLocation")]
		public WeaponLocation WeaponLocation = WeaponLocation.Any;
        public WeaponComponent[] WeaponComponents;

        internal LoadoutWeapon()
        {
        }
    }

    public sealed class WeaponComponent
    {
        [XmlAttribute("ComponentHash")]
        public string ComponentHash;

        internal WeaponComponent()
        {
        }
    }
}
