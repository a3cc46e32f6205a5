/*
 * Holds one vehicle model with its color, livery numbers, extras, passenger settings and optional
 * typed extra data as read from XML, and spawns a configured Rage vehicle from it. Finish must run
 * before Spawn, because it parses the comma-separated livery text into the private list that Spawn
 * reads. Spawn loads and spawns the model and applies a random livery and the color. It then
 * either spins helicopter blades and returns early, or sets extras 1 to 12, repairs the vehicle
 * and randomizes its plate. The Specified properties decide which attributes XmlSerializer writes,
 * and the two Get methods create ExtraData of the requested subtype on demand.
 */
namespace PolicingRedefined.Backup.Customization.Models
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Xml.Serialization;

    using PolicingRedefined.Engine;
    using PolicingRedefined.Engine.Entities;
    using PolicingRedefined.Engine.Natives;
    using PolicingRedefined.Engine.Utility.Extensions;
    using PolicingRedefined.Engine.Utility.Helpers;

    public sealed class BackupVehicleDivisionVehicle : BackupVehicleDivisionComponent, IRandomizable
    {
        #region Fields

        /// <summary>
        /// Marks pax and pax_chance as unset so neither is written.
        /// </summary>
        private const int DefaultInvalidInt = -1;

        /// <summary>
        /// Null until Finish runs, then holds only the positive livery numbers; Spawn reads its
        /// Count, so calling Spawn first throws.
        /// </summary>
        private List<int> _liveries;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets the xml attribute of 'chance'.
        /// <para>
        /// This indicates the chance of this model being chosen at random.
        /// </para>
        /// </summary>
        [XmlAttribute("chance")]
        public int Chance { get; set; }

        [XmlIgnore]
        public bool PassengersAmountSpecified { get { return this.PassengersAmount != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool PassengersChanceSpecified { get { return this.PassengersChance != DefaultInvalidInt; } }

        /// <summary>
        /// Livery is written only when it has non-whitespace text, the same test Finish uses before
        /// parsing.
        /// </summary>
        [XmlIgnore]
        public bool LiverySpecified { get { return !string.IsNullOrWhiteSpace(this.Livery); } }

        [XmlIgnore]
        public bool HasExtra1Specified { get { return this.HasExtra1; } }

        [XmlIgnore]
        public bool HasExtra2Specified { get { return this.HasExtra2; } }

        [XmlIgnore]
        public bool HasExtra3Specified { get { return this.HasExtra3; } }

        [XmlIgnore]
        public bool HasExtra4Specified { get { return this.HasExtra4; } }

        [XmlIgnore]
        public bool HasExtra5Specified { get { return this.HasExtra5; } }

        [XmlIgnore]
        public bool HasExtra6Specified { get { return this.HasExtra6; } }

        [XmlIgnore]
        public bool HasExtra7Specified { get { return this.HasExtra7; } }

        [XmlIgnore]
        public bool HasExtra8Specified { get { return this.HasExtra8; } }

        [XmlIgnore]
        public bool HasExtra9Specified { get { return this.HasExtra9; } }

        [XmlIgnore]
        public bool HasExtra10Specified { get { return this.HasExtra10; } }

        [XmlIgnore]
        public bool HasExtra11Specified { get { return this.HasExtra11; } }

        [XmlIgnore]
        public bool HasExtra12Specified { get { return this.HasExtra12; } }

        /// <summary>
        /// Written only when ExtraData is a subtype whose constructor set IsValidType, so null or a
        /// bare base instance is left out.
        /// </summary>
        [XmlIgnore]
        public bool ExtraDataSpecified
        {
            get
            {
                var extraData = this.ExtraData;
                return extraData != null && extraData.IsValidType;
            }
        }

        [XmlIgnore]
        internal Color ColorValue
        {
            // Integer text is read as a packed ARGB value and anything else as a color name. For
            // example, "-16776961" is 0xFF0000FF, opaque blue, while "Red" goes through FromName.
            // Hex text such as "FF0000FF" fails int.TryParse and is looked up as a name.
            get { return int.TryParse(this.Color, out int color) ? System.Drawing.Color.FromArgb(color) : System.Drawing.Color.FromName(this.Color); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates a new vehicle and applies the configured settings before returning it.
        /// </summary>
        /// <param name="location">
        /// The location where the vehicle will be spawned.
        /// </param>
        /// <returns>
        /// A <see cref="Rage.Vehicle"/> instance with the configured settings.
        /// </returns>
        internal Rage.Vehicle Spawn(Location location)
        {
            var model = new Rage.Model(this.ModelName);
            model.LoadAndWait();

            // Cannot use the non-safe spawn method since we need to wait for the vehicle to exist.
            var vehicle = SpawnHelper.SpawnVehicleSafe(location.Position, model, location.Heading, true);

            // Livery numbers are one-based, so the entry returned by Random() is reduced by one:
            // from livery="2,4" the native receives 1 or 3. An empty list leaves the spawned
            // livery as it is.
            if (this._liveries.Count > 0)
            {
                NativeFunctions.SetVehicleLivery(vehicle, this._liveries.Random() - 1);
            }

            // Primary and secondary both get the same value; with no color attribute the vehicle
            // keeps the colors it spawned with.
            if (this.Color != null)
            {
                var colorValue = this.ColorValue;
                vehicle.PrimaryColor = colorValue;
                vehicle.SecondaryColor = colorValue;
            }

            // Helicopters get blade speed 1.0 and return here, so they skip the extras, Repair and
            // RandomizePlate.
            if (model.IsHelicopter)
            {
                NativeFunctions.SetHeliBladeSpeed(vehicle, 1.0f);
                return vehicle;
            }
            else
            {
                // Each extra id is touched only if the model has it, and the native gets the
                // negated flag: extra_1=true passes false, while extra_1=false or an omitted
                // attribute passes true.
                if (NativeFunctions.DoesExtraExist(vehicle, 1))
                {
                    NativeFunctions.SetVehicleExtra(vehicle, 1, !this.HasExtra1);
                }

                if (NativeFunctions.DoesExtraExist(vehicle, 2))
                {
                    NativeFunctions.SetVehicleExtra(vehicle, 2, !this.HasExtra2);
                }

                if (NativeFunctions.DoesExtraExist(vehicle, 3))
                {
                    NativeFunctions.SetVehicleExtra(vehicle, 3, !this.HasExtra3);
                }

                if (NativeFunctions.DoesExtraExist(vehicle, 4))
                {
                    NativeFunctions.SetVehicleExtra(vehicle, 4, !this.HasExtra4);
                }

                if (NativeFunctions.DoesExtraExist(vehicle, 5))
                {
                    NativeFunctions.SetVehicleExtra(vehicle, 5, !this.HasExtra5);
                }

                if (NativeFunctions.DoesExtraExist(vehicle, 6))
                {
                    NativeFunctions.SetVehicleExtra(vehicle, 6, !this.HasExtra6);
                }

                if (NativeFunctions.DoesExtraExist(vehicle, 7))
                {
                    NativeFunctions.SetVehicleExtra(vehicle, 7, !this.HasExtra7);
                }

                if (NativeFunctions.DoesExtraExist(vehicle, 8))
                {
                    NativeFunctions.SetVehicleExtra(vehicle, 8, !this.HasExtra8);
                }

                if (NativeFunctions.DoesExtraExist(vehicle, 9))
                {
                    NativeFunctions.SetVehicleExtra(vehicle, 9, !this.HasExtra9);
                }

                if (NativeFunctions.DoesExtraExist(vehicle, 10))
                {
                    NativeFunctions.SetVehicleExtra(vehicle, 10, !this.HasExtra10);
                }

                if (NativeFunctions.DoesExtraExist(vehicle, 11))
                {
                    NativeFunctions.SetVehicleExtra(vehicle, 11, !this.HasExtra11);
                }

                if (NativeFunctions.DoesExtraExist(vehicle, 12))
                {
                    NativeFunctions.SetVehicleExtra(vehicle, 12, !this.HasExtra12);
                }
            }

            // Runs after the extras, only on the non-helicopter path.
            vehicle.Repair();
            vehicle.RandomizePlate();
            return vehicle;
        }

        /// <summary>
        /// Returns the current AnimalControlData, or replaces whatever ExtraData held (null or a
        /// TowTruckData) with a new default instance. The result is never null, and later calls
        /// return that same instance.
        /// </summary>
        internal AnimalControlData GetAnimalControlData()
        {
            if (this.ExtraData is AnimalControlData res)
            {
                return res;
            }

            res = new AnimalControlData();
            this.ExtraData = res;
            return res;
        }

        /// <summary>
        /// Same pattern for TowTruckData; calling it on a vehicle holding AnimalControlData
        /// discards that data.
        /// </summary>
        internal TowTruckData GetTowTruckData()
        {
            if (this.ExtraData is TowTruckData res)
            {
                return res;
            }

            res = new TowTruckData();
            this.ExtraData = res;
            return res;
        }

        /// <summary>
        /// Rebuilds the list on each call. Entries are split on commas and trimmed, and any entry
        /// that is not an integer or is 0 or less is dropped: " 1, x,0,3" gives [1, 3]. An empty or
        /// whitespace Livery leaves an empty, non-null list.
        /// </summary>
        internal override void Finish()
        {
            this._liveries = new List<int>();
            if (string.IsNullOrWhiteSpace(this.Livery)) return;

            var split = this.Livery.Split(new[] { ',' });
            foreach (var str in split)
            {
                if (int.TryParse(str.Trim(), out var value) && value > 0)
                {
                    this._liveries.Add(value);
                }
            }
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// Element text, handed to Rage.Model as the model name in Spawn.
        /// </summary>
        [XmlText]
        public string ModelName;

        /// <summary>
        /// Specifies the color of the vehicle.
        /// <para>
        /// This value can be either a known color name or the ARGB value.
        /// </para>
        /// </summary>
        [XmlAttribute("color")]
        public string Color;

        [XmlAttribute("pax")]
        public int PassengersAmount = DefaultInvalidInt;

        [XmlAttribute("pax_chance")]
        public int PassengersChance = DefaultInvalidInt;

        [XmlAttribute("livery")]
        public string Livery;

        /// <summary>
        /// Extra flags 1 to 12 map to extra ids 1 to 12 in Spawn; false is the default and is not
        /// written.
        /// </summary>
        [XmlAttribute("extra_1")]
        public bool HasExtra1;

        [XmlAttribute("extra_2")]
        public bool HasExtra2;

        [XmlAttribute("extra_3")]
        public bool HasExtra3;

        [XmlAttribute("extra_4")]
        public bool HasExtra4;

        [XmlAttribute("extra_5")]
        public bool HasExtra5;

        [XmlAttribute("extra_6")]
        public bool HasExtra6;

        [XmlAttribute("extra_7")]
        public bool HasExtra7;

        [XmlAttribute("extra_8")]
        public bool HasExtra8;

        [XmlAttribute("extra_9")]
        public bool HasExtra9;

        [XmlAttribute("extra_10")]
        public bool HasExtra10;

        [XmlAttribute("extra_11")]
        public bool HasExtra11;

        [XmlAttribute("extra_12")]
        public bool HasExtra12;

        /// <summary>
        /// Serialized as a child element; the XmlInclude attributes on ExtraBackupVehicleData let
        /// it carry AnimalControlData or TowTruckData.
        /// </summary>
        [XmlElement]
        public ExtraBackupVehicleData ExtraData;

        #endregion Fields
    }
}
