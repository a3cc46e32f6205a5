/*
 * Describes one backup unit loaded from XML: its officer peds (normal, rain and snow outfits),
 * vehicles, weapons and K9 look, plus the spawn distance and chance. After deserialization, Finish
 * must run once. It turns the raw arrays into weighted random lists and weapon hash sets.
 * RandomPed, RandomVehicle, the gun pickers, GiveWeaponsToPed and SpawnUnitVariation all read
 * those lists and fail with a null reference before it. SpawnUnitVariation is the main path: it
 * picks a vehicle, finds where to put it, and fills it with a driver and passengers. It then arms
 * every occupant and can add a K9 to a free seat.
 */
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Engine.Utility.Resources;
using Rage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PolicingRedefined.Backup.Customization.Models
{
    public sealed class BackupVehicleDivision : BackupVehicleDivisionComponent, IRandomizable
    {
        /// <summary>
        /// Used only when the spawn_distance attribute is absent. A value below 0.1 that comes from
        /// XML is replaced in Finish by 150, not by this constant.
        /// </summary>
        private const float DefaultSpawnDistance = 250f;
        /// <summary>
        /// Marks a K9 texture attribute as unset. The matching Specified properties compare against
        /// it, and SpawnK9 skips a texture that still holds it.
        /// </summary>
        private const int DefaultInvalidInt = -1;
        /// <summary>
        /// Shown and thrown by Finish when no ped without a rain or snow outfit is listed.
        /// </summary>
        private const string InvalidPedList = "'VehicleDivision.Peds' must contain at least one 'Ped' entry that works for all (normal) weather.";
        private const string InvalidVehicleList = "'VehicleDivision.Vehicles' must contain at least one 'Vehicle' entry.";
        /// <summary>
        /// Fallback for a blank K9 name, and also one of the case labels in the SpawnK9 name
        /// switch.
        /// </summary>
        internal const string DefaultK9ModelName = "shepherd";

        [XmlAttribute("spawn_distance")]
        public float SpawnDistance = DefaultSpawnDistance;

        [XmlAttribute("name_list_id")]
        public string NameListId;
        [XmlAttribute("chance")]
        public int Chance { get; set; }

        [XmlArray("Peds"), XmlArrayItem("Ped")]
        public BackupVehicleDivisionPed[] Peds = new BackupVehicleDivisionPed[0];
        /// <summary>
        /// Normal-weather peds only. The rain and snow lists hold peds flagged with those outfits,
        /// and either can end up empty.
        /// </summary>
        private WeightedList<BackupVehicleDivisionPed> _randomizedPeds;
        private WeightedList<BackupVehicleDivisionPed> _randomizedRainPeds;
        private WeightedList<BackupVehicleDivisionPed> _randomizedSnowPeds;

        [XmlArray("Vehicles"), XmlArrayItem("Vehicle")]
        public BackupVehicleDivisionVehicle[] Vehicles = new BackupVehicleDivisionVehicle[0];
        private WeightedList<BackupVehicleDivisionVehicle> _randomizedVehicles;

        [XmlArray("LongGuns"), XmlArrayItem("LongGun")]
        public BackupVehicleDivisionWeapon[] LongGuns = new BackupVehicleDivisionWeapon[0];
        [XmlArray("HandGuns"), XmlArrayItem("HandGun")]
        public BackupVehicleDivisionWeapon[] HandGuns = new BackupVehicleDivisionWeapon[0];
        [XmlArray("NonLethals"), XmlArrayItem("NonLethal")]
        public string[] NonLethals = new string[0];
        private WeightedList<BackupVehicleDivisionWeapon> _randomizedHandGuns;
        private WeightedList<BackupVehicleDivisionWeapon> _randomizedLongGuns;

        /// <summary>
        /// Start as empty sets, so they are usable even when Finish finds no entries. Finish
        /// replaces each one only when its source array is non-empty.
        /// </summary>
        internal HashSet<uint> NonLethalHashes = new HashSet<uint>();
        internal HashSet<uint> HandGunHashes = new HashSet<uint>();
        internal HashSet<uint> LongGunHashes = new HashSet<uint>();

        [XmlAttribute("k9_model")]
        public string K9Model;
        [XmlAttribute("k9_tex_face")]
        public int K9TexFace = DefaultInvalidInt;
        [XmlAttribute("k9_tex_shirt")]
        public int K9TexShirt = DefaultInvalidInt;
        [XmlAttribute("k9_tex_accessories")]
        public int K9TexAccessories = DefaultInvalidInt;

        /// <summary>
        /// XmlSerializer's Specified pattern: when this returns false, the member is left out on
        /// serialization, so unset values are not written back.
        /// </summary>
        [XmlIgnore]
        public bool NameListIdSpecified { get { return !string.IsNullOrEmpty(NameListId); } }
        [XmlIgnore]
        public bool K9TexFaceSpecified { get { return K9TexFace != DefaultInvalidInt; } }
        [XmlIgnore]
        public bool K9TexShirtSpecified { get { return K9TexShirt != DefaultInvalidInt; } }
        [XmlIgnore]
        public bool K9TexAccessoriesSpecified { get { return K9TexAccessories != DefaultInvalidInt; } }

        /// <summary>
        /// With basedOnWeather, rain is checked before snow. When the weather-specific list yields
        /// null, a ped from the normal list is used instead. Without weather, only the normal list
        /// is used.
        /// </summary>
        internal BackupVehicleDivisionPed RandomPed(bool basedOnWeather = true)
        {
            if (!basedOnWeather)
            {
                return _randomizedPeds.Next();
            }

            if (NativeFunctions.IsWeatherRain())
            {
                return _randomizedRainPeds.Next() ?? _randomizedPeds.Next();
            }

            if (NativeFunctions.IsWeatherSnow())
            {
                return _randomizedSnowPeds.Next() ?? _randomizedPeds.Next();
            }

            return _randomizedPeds.Next();
        }

        internal BackupVehicleDivisionVehicle RandomVehicle()
        {
            return _randomizedVehicles.Next();
        }
        internal BackupVehicleDivisionWeapon RandomHandGun()
        {
            return _randomizedHandGuns.Next();
        }

        internal BackupVehicleDivisionWeapon RandomLongGun()
        {
            return _randomizedLongGuns.Next();
        }

        internal void SpawnUnitVariation(Rage.Vector3 position, out Location spawnLocation, out Rage.Vehicle vehicle, out List<Rage.Ped> peds, bool useAroundPos = true, bool spawnK9 = false, int forcePax = -1)
        {
            var backupVehicle = RandomVehicle();
            var vehicleModel = (Rage.Model)backupVehicle.ModelName;
            // The model must be loaded before IsHelicopter and NumberOfSeats are read and before
            // the vehicle is spawned.
            vehicleModel.LoadAndWait();

            if (vehicleModel.IsHelicopter)
            {
                // Helicopters ignore both position and useAroundPos. Coordinates are found
                // relative to the main player, and the heading is fixed at 0.
                spawnLocation = new Location(NativeFunctions.FindSpawnCoordsForHeli(Helper.MainPlayer), 0f);
            }
            else if (useAroundPos)
            {
                // Searches for a spawn point around position, passing this division's
                // SpawnDistance.
                SpawnHelper.GetVehicleSpawnPointSafe(position, vehicleModel, out spawnLocation, SpawnDistance);
                Logger.LogDebug($"SpawnHelper: Found vehicle spawn point at {position.ToString()}.");
            }
            else
            {
                // Uses position exactly, with a heading of 0.
                spawnLocation = new Location(position, 0f);
            }

            vehicle = backupVehicle.Spawn(spawnLocation);

            int paxCount;
            // -1 means the passenger count is random. Any other value is used as given, and the
            // seat loop below limits it to the seats that are actually free.
            if (forcePax == -1)
            {
                // Passengers are all or none. Example: PassengersAmount 3 in a 4-seat model gives
                // min(3, 3) = 3, while a 2-seat model gives min(3, 1) = 1. If the PassengersChance
                // roll fails, the count is 0.
                var maxPax = Math.Min(backupVehicle.PassengersAmount, vehicleModel.NumberOfSeats - 1);
                paxCount = backupVehicle.PassengersAmount > 0 && Helper.GetRandomChance(backupVehicle.PassengersChance) ? maxPax : 0;
            }
            else
            {
                paxCount = forcePax;
            }

            // Capacity covers the driver plus the passengers. A K9 may add one more entry.
            peds = new List<Rage.Ped>(paxCount + 1);
            var driver = RandomPed();
            // The driver is spawned without a seat index, while each passenger below gets an
            // explicit free seat index.
            peds.Add(driver.Spawn(spawnLocation, vehicle));

            for (int i = 0; i < paxCount; i++)
            {
                var pax = RandomPed();
                var paxSeatIndex = vehicle.GetFreePassengerSeatIndex();
                // Stops early once no passenger seat is free, so peds can hold fewer than paxCount
                // + 1 entries.
                if (!paxSeatIndex.HasValue)
                {
                    break;
                }
                peds.Add(pax.Spawn(spawnLocation, vehicle, paxSeatIndex.Value));
            }

            // Arms every human occupant after all of them are seated. The K9 is added afterwards,
            // so it gets no weapons.
            foreach (var ped in peds)
            {
                GiveWeaponsToPed(ped);
            }

            if (spawnK9)
            {
                var k9 = SpawnK9(spawnLocation, vehicle);
                // SpawnK9 returns null when the vehicle has no usable seat, so only a dog that
                // exists is added to peds.
                if (k9.Exists())
                {
                    peds.Add(k9);
                }
            }
        }

        /// <summary>
        /// Gives every non-lethal by name with ammo -1 and no equip. It then adds one
        /// weighted-random handgun and one long gun, but only if those lists have entries. Finish
        /// leaves them as empty lists when no guns are listed, which is why Count is checked.
        /// </summary>
        internal void GiveWeaponsToPed(Rage.Ped ped)
        {
            foreach (var item in NonLethals)
            {
                ped.Inventory.GiveNewWeapon(item, -1, false);
            }

            if (_randomizedHandGuns.Count != 0)
            {
                RandomHandGun().Spawn(ped);
            }

            if (_randomizedLongGuns.Count != 0)
            {
                RandomLongGun().Spawn(ped);
            }
        }

        /// <summary>
        /// Uses this division's K9Model. A null or blank value falls back to the default in the
        /// overload below.
        /// </summary>
        internal Rage.Ped SpawnK9(Location spawnLocation, Rage.Vehicle vehicle = null)
        {
            return SpawnK9(spawnLocation, K9Model, vehicle);
        }

        internal Rage.Ped SpawnK9(Location spawnLocation, string k9ModelName, Rage.Vehicle vehicle = null)
        {
            // Whitespace-only names count as blank here, so they are logged as a warning and
            // replaced with the default.
            if (string.IsNullOrWhiteSpace(k9ModelName))
            {
                Logger.LogWarn($"SpawnK9: Provided K9 model is null or empty, falling back to default model (k9ModelName: {k9ModelName}).");
                k9ModelName = DefaultK9ModelName;
            }

            // Matching ignores case through ToLower. Example: "Husky" becomes "husky" and maps to
            // A_C_Husky. Any unknown name, such as "poodle", falls through to A_C_Shepherd.
            var model = (Rage.Model)(k9ModelName.ToLower() switch
            {
                "chop" => "A_C_Chop",
                "husky" => "A_C_Husky",
                DefaultK9ModelName => "A_C_Shepherd",
                "rottweiler" => "A_C_Rottweiler",
                "retriever" => "A_C_Retriever",
                _ => "A_C_Shepherd",
            });

            var k9 = SpawnHelper.SpawnPedSafe(spawnLocation.Position, model, spawnLocation.Heading, true);

            // Only textures set in XML are applied, always on drawable 0. Math.Max turns any other
            // negative value into 0. For example, -5 becomes texture 0, while the unset value -1
            // is skipped entirely.
            if (K9TexFaceSpecified)
            {
                k9.SetVariation(PedClothingComp.Head, 0, Math.Max(0, K9TexFace));
            }

            if (K9TexShirtSpecified)
            {
                k9.SetVariation(PedClothingComp.Torso, 0, Math.Max(0, K9TexShirt));
            }

            if (K9TexAccessoriesSpecified)
            {
                k9.SetVariation(PedClothingComp.Special, 0, Math.Max(0, K9TexAccessories));
            }

            // Without an existing vehicle, the dog stays on foot at the spawn location.
            if (!vehicle.Exists())
            {
                return k9;
            }

            int seat;
            // Seat 2 is tried first, then seat 0. If neither is free, the dog is deleted and null
            // is returned, so the caller must check the result.
            if (vehicle.IsSeatFree(2))
            {
                seat = 2;
            }
            else if (vehicle.IsSeatFree(0))
            {
                seat = 0;
            }
            else
            {
                k9.Delete();
                return null;
            }

            k9.WarpIntoVehicle(vehicle, seat);
            return k9;
        }

        /// <summary>
        /// Runs after deserialization and before any random pick or spawn. It validates the lists
        /// and builds every weighted list and hash set. A missing ped or vehicle list shows two
        /// notifications and throws.
        /// </summary>
        internal override void Finish()
        {
            // Set default spawn distance if none / too close is set.
            if (SpawnDistance < 0.1f)
            {
                // Zero and negative values also land here.
                SpawnDistance = 150f;
            }

            // Prepare random weapons, ped and vehicle settings.
            var totalPedChance = 0;
            var totalRainPedChance = 0;
            var totalSnowPedChance = 0;
            var trimmedPeds = new List<BackupVehicleDivisionPed>();
            var trimmedRainPeds = new List<BackupVehicleDivisionPed>();
            var trimmedSnowPeds = new List<BackupVehicleDivisionPed>();
            foreach (var ped in Peds)
            {
                ped.Finish();
                // Rain is tested first, so a ped flagged for both rain and snow goes only into the
                // rain list.
                if (ped.IsRainOutfit)
                {
                    trimmedRainPeds.Add(ped);
                    totalRainPedChance += ped.Chance;
                    continue;
                }
                if (ped.IsSnowOutfit)
                {
                    trimmedSnowPeds.Add(ped);
                    totalSnowPedChance += ped.Chance;
                    continue;
                }
                trimmedPeds.Add(ped);
                totalPedChance += ped.Chance;
            }

            // Checked before the 100 / Count division below, so an empty normal list raises the
            // configured message instead of an arithmetic error.
            if (trimmedPeds.Count == 0)
            {
                DisplayXmlError(InvalidPedList);
                throw new DivideByZeroException(InvalidPedList);
            }
 
            var evenPedChance = -1;
            // When every normal ped has chance 0, the peds share 100 evenly by integer division.
            // Example: 3 peds get 33 each. If any chance is non-zero, each ped keeps its own
            // Chance, so zero-chance peds are never picked.
            if (totalPedChance == 0)
            {
                evenPedChance = (100 / trimmedPeds.Count);
            }

            var randomizedPeds = new List<WeightedListItem<BackupVehicleDivisionPed>>(trimmedPeds.Count);
            foreach (var trimmed in trimmedPeds)
            {
                var item = new WeightedListItem<BackupVehicleDivisionPed>(trimmed, evenPedChance != -1 ? evenPedChance : trimmed.Chance);
                randomizedPeds.Add(item);
            }
            trimmedPeds.Clear();

            var evenRainPedChance = -1;
            // Rain peds are optional. The Count check avoids dividing by zero, and an empty list
            // becomes an empty weighted list that RandomPed falls back from.
            if (trimmedRainPeds.Count != 0 && totalRainPedChance == 0)
            {
                evenRainPedChance = 100 / trimmedRainPeds.Count;
            }

            var randomizedRainPeds = new List<WeightedListItem<BackupVehicleDivisionPed>>(trimmedRainPeds.Count);
            foreach (var trimmed in trimmedRainPeds)
            {
                var item = new WeightedListItem<BackupVehicleDivisionPed>(trimmed, evenRainPedChance != -1 ? evenRainPedChance : trimmed.Chance);
                randomizedRainPeds.Add(item);
            }
            trimmedRainPeds.Clear();

            var evenSnowPedChance = -1;
            // Same rule as rain: optional, with an even split only when all snow chances are 0.
            if (trimmedSnowPeds.Count != 0 && totalSnowPedChance == 0)
            {
                evenSnowPedChance = 100 / trimmedSnowPeds.Count;
            }

            var randomizedSnowPeds = new List<WeightedListItem<BackupVehicleDivisionPed>>(trimmedSnowPeds.Count);
            foreach (var trimmed in trimmedSnowPeds)
            {
                var item = new WeightedListItem<BackupVehicleDivisionPed>(trimmed, evenSnowPedChance != -1 ? evenSnowPedChance : trimmed.Chance);
                randomizedSnowPeds.Add(item);
            }
            trimmedSnowPeds.Clear();

            _randomizedPeds = new WeightedList<BackupVehicleDivisionPed>(randomizedPeds);
            _randomizedRainPeds = new WeightedList<BackupVehicleDivisionPed>(randomizedRainPeds);
            _randomizedSnowPeds = new WeightedList<BackupVehicleDivisionPed>(randomizedSnowPeds);

            // At least one vehicle is required, because RandomVehicle has no fallback.
            if (Vehicles.Length == 0)
            {
                DisplayXmlError(InvalidVehicleList);
                throw new DivideByZeroException(InvalidVehicleList);
            }

            var evenVehicleChance = -1;
            // Example: two vehicles with chance 0 give 100 / 2 = 50 each. Chances of 0 and 10 are
            // kept as they are, so the first vehicle is never picked.
            var totalVehicleChance = Vehicles.Sum(vehicle => vehicle.Chance);
            if (totalVehicleChance == 0)
            {
                evenVehicleChance = 100 / Vehicles.Length;
            }

            var randomizedVehicles = new WeightedListItem<BackupVehicleDivisionVehicle>[Vehicles.Length];
            for (int i = 0; i < Vehicles.Length; i++)
            {
                var veh = Vehicles[i];
                // Each vehicle's Finish runs here, after the chance sum above has been taken.
                veh.Finish();
                var item = new WeightedListItem<BackupVehicleDivisionVehicle>(veh, evenVehicleChance == -1 ? veh.Chance : evenVehicleChance);
                randomizedVehicles[i] = item;
            }
            _randomizedVehicles = new WeightedList<BackupVehicleDivisionVehicle>(randomizedVehicles);

            if (NonLethals.Length != 0)
            {
                // The hashes come from the configured names. When no non-lethals are listed, the
                // initial empty set stays.
                NonLethalHashes = new HashSet<uint>(NonLethals.Length);
                foreach (var nonLethal in NonLethals)
                {
                    NonLethalHashes.Add(Rage.Game.GetHashKey(nonLethal));
                }
            }
            if (HandGuns.Length != 0)
            {
                // Builds the handgun weighted list and the set of handgun model hashes in the same
                // pass, using the same even-split rule as peds and vehicles.
                HandGunHashes = new HashSet<uint>(HandGuns.Length);
                var randomizedHandGuns = new WeightedListItem<BackupVehicleDivisionWeapon>[HandGuns.Length];
                var evenHandGunsChance = -1;
                int totalHandGunChance = HandGuns.Sum(weapon => weapon.Chance);
                if (totalHandGunChance == 0)
                {
                    evenHandGunsChance = 100 / HandGuns.Length;
                }

                for (int i = 0; i < HandGuns.Length; i++)
                {
                    var weapon = HandGuns[i];
                    weapon.Finish();
                    var item = new WeightedListItem<BackupVehicleDivisionWeapon>(weapon, evenHandGunsChance == -1 ? weapon.Chance : evenHandGunsChance);
                    randomizedHandGuns[i] = item;
                    HandGunHashes.Add(Rage.Game.GetHashKey(weapon.ModelName));
                }
                _randomizedHandGuns = new WeightedList<BackupVehicleDivisionWeapon>(randomizedHandGuns);
            }
            else
            {
                // An empty list rather than null, so the Count check in GiveWeaponsToPed works.
                _randomizedHandGuns = new WeightedList<BackupVehicleDivisionWeapon>();
            }

            if (LongGuns.Length != 0)
            {
                // Same steps as the handguns, applied to long guns.
                LongGunHashes = new HashSet<uint>(LongGuns.Length);
                var randomizedLongGuns = new WeightedListItem<BackupVehicleDivisionWeapon>[LongGuns.Length];
                var evenLongGunsChance = -1;
                int totalLongGunChance = LongGuns.Sum(weapon => weapon.Chance);
                if (totalLongGunChance == 0)
                {
                    evenLongGunsChance = 100 / LongGuns.Length;
                }

                for (int i = 0; i < LongGuns.Length; i++)
                {
                    var weapon = LongGuns[i];
                    weapon.Finish();
                    var item = new WeightedListItem<BackupVehicleDivisionWeapon>(weapon, evenLongGunsChance == -1 ? weapon.Chance : evenLongGunsChance);
                    randomizedLongGuns[i] = item;
                    LongGunHashes.Add(Rage.Game.GetHashKey(weapon.ModelName));
                }
                _randomizedLongGuns = new WeightedList<BackupVehicleDivisionWeapon>(randomizedLongGuns);
            }
            else
            {
                // Empty for the same reason as the handgun list.
                _randomizedLongGuns = new WeightedList<BackupVehicleDivisionWeapon>();
            }
        }

        /// <summary>
        /// Shows the specific message, then a general hint to check the log and the XML, as two
        /// separate error notifications.
        /// </summary>
        private static void DisplayXmlError(string errorMessage)
        {
            BasicUI.DisplayErrorNotification(errorMessage);
            BasicUI.DisplayErrorNotification("Check the log for details and your XMLs for content, syntax and typos (case-sensitive!). Only then contact us on Discord with your XMLs if you need further help.");
        }
    }
}
