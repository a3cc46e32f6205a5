/*
 * Describes one weapon model with up to six component names and gives it to a ped. Static defaults
 * supply a non-lethal model list, one handgun entry and two weighted long-gun entries. Each entry
 * is built by the internal constructor, and its chance is used both as the model's Chance and as
 * the list weight. Spawn gives the weapon with the requested ammo and then adds each non-null
 * component in order.
 */
namespace PolicingRedefined.Backup.Customization.Models
{
    using System;
    using System.Xml.Serialization;

    using PolicingRedefined.Engine;
    using PolicingRedefined.Engine.Utility.Resources;

    public sealed class BackupVehicleDivisionWeapon : BackupVehicleDivisionComponent, IRandomizable
    {
        #region Fields

        /// <summary>
        /// These arrays read constants declared further down; consts are compile-time values, so
        /// the order of declarations does not matter here.
        /// </summary>
        internal static readonly string[] DefaultNonLethals = {
            DefaultNonLethalModel
        };

        /// <summary>
        /// A single entry whose weight and Chance are both 100, with DefaultHandGunComp as
        /// Component1.
        /// </summary>
        internal static readonly WeightedListItem<BackupVehicleDivisionWeapon>[] DefaultHandGunsWeighted = {
            new WeightedListItem<BackupVehicleDivisionWeapon>(
                new BackupVehicleDivisionWeapon(
                    DefaultHandGunModel,
                    DefaultHandGunChance,
                    DefaultHandGunComp
                ),
                DefaultHandGunChance
            )
        };

        /// <summary>
        /// Rifle and shotgun weights are 67 and 33, summing to 100; only the rifle gets a
        /// component.
        /// </summary>
        internal static readonly WeightedListItem<BackupVehicleDivisionWeapon>[] DefaultLongGunsWeighted = {
            new WeightedListItem<BackupVehicleDivisionWeapon>(
                new BackupVehicleDivisionWeapon(
                    DefaultRifleModel,
                    DefaultRifleChance,
                    DefaultRifleComp
                ),
                DefaultRifleChance
            ),
            new WeightedListItem<BackupVehicleDivisionWeapon>(
                new BackupVehicleDivisionWeapon(
                    DefaultShotgunModel,
                    DefaultShotgunChance
                ),
                DefaultShotgunChance
            )
        };

        private const string DefaultNonLethalModel = "WEAPON_STUNGUN";
        private const string DefaultHandGunModel = "WEAPON_PISTOL";
        private const string DefaultHandGunComp = "COMPONENT_AT_PI_FLSH";
        private const int DefaultHandGunChance = 100;
        private const string DefaultRifleModel = "WEAPON_CARBINERIFLE";
        private const string DefaultRifleComp = "COMPONENT_AT_AR_FLSH";
        private const int DefaultRifleChance = 67;
        private const string DefaultShotgunModel = "WEAPON_PUMPSHOTGUN";
        private const int DefaultShotgunChance = 33;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Public parameterless constructor that XmlSerializer needs to create instances while
        /// reading.
        /// </summary>
        public BackupVehicleDivisionWeapon()
        {
        }

        /// <summary>
        /// Used for the built-in defaults; a null component1 means no component, and components 2
        /// to 6 stay null.
        /// </summary>
        internal BackupVehicleDivisionWeapon(string modelName, int chance, string component1 = null)
        {
            this.ModelName = modelName;
            this.Chance = chance;
            this.Component1 = component1;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the xml attribute of 'chance'.
        /// <para>
        /// This indicates the chance of this model being chosen at random.
        /// </para>
        /// </summary>
        [XmlAttribute("chance")]
        public int Chance { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gives a new weapon to the ped and applies the configured components.
        /// </summary>
        /// <param name="ped">
        /// The ped to add the weapon to.
        /// </param>
        /// <param name="ammo">
        /// The ammo to add to the weapon.
        /// </param>
        internal void Spawn(Rage.Ped ped, short ammo = 248)
        {
            var weaponAsset = new Rage.WeaponAsset(this.ModelName);
            // The weapon is given outside the try, so a failing component never skips the weapon
            // itself.
            ped.Inventory.GiveNewWeapon(weaponAsset, ammo, false);

            // One try covers all six additions: if component 3 throws, components 4 to 6 are not
            // attempted, and a single warning is logged without naming the component.
            try
            {
                if (this.Component1 != null)
                {
                    ped.Inventory.AddComponentToWeapon(weaponAsset, this.Component1);
                }

                if (this.Component2 != null)
                {
                    ped.Inventory.AddComponentToWeapon(weaponAsset, this.Component2);
                }

                if (this.Component3 != null)
                {
                    ped.Inventory.AddComponentToWeapon(weaponAsset, this.Component3);
                }

                if (this.Component4 != null)
                {
                    ped.Inventory.AddComponentToWeapon(weaponAsset, this.Component4);
                }

                if (this.Component5 != null)
                {
                    ped.Inventory.AddComponentToWeapon(weaponAsset, this.Component5);
                }

                if (this.Component6 != null)
                {
                    ped.Inventory.AddComponentToWeapon(weaponAsset, this.Component6);
                }
            }
            catch (Exception)
            {
                Logger.LogWarn($"Failed to add component to weapon '{this.ModelName}' for ped '{ped.Model.Name}'.");
            }
        }

        /// <summary>
        /// Empty because Spawn reads the fields directly.
        /// </summary>
        internal override void Finish()
        {
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// Element text, used as the weapon asset name in Spawn.
        /// </summary>
        [XmlText]
        public string ModelName;

        /// <summary>
        /// An omitted attribute leaves the slot null, which Spawn skips; set names are passed to
        /// AddComponentToWeapon as written.
        /// </summary>
        [XmlAttribute("comp_1")]
        public string Component1;

        [XmlAttribute("comp_2")]
        public string Component2;

        [XmlAttribute("comp_3")]
        public string Component3;

        [XmlAttribute("comp_4")]
        public string Component4;

        [XmlAttribute("comp_5")]
        public string Component5;

        [XmlAttribute("comp_6")]
        public string Component6;

        #endregion Fields
    }
}
