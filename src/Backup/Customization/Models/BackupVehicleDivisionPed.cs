/*
 * Holds one ped model and its clothing, prop, mask and armor settings as read from XML attributes,
 * and turns them into a spawned, dressed Rage ped. Int settings start at -1, meaning unset. Each
 * paired Specified property tells XmlSerializer to write an attribute only when its value differs
 * from that default or, for flags, is true. Spawn loads and spawns the model, may randomize an MP
 * appearance, applies each component pair through SetVariation and each prop pair through SetProp,
 * adds armor and may warp the ped into a vehicle. Both helpers turn one-based config numbers into
 * zero-based game indices and log failures instead of throwing.
 */
namespace PolicingRedefined.Backup.Customization.Models
{
    using System;
    using System.Xml.Serialization;

    using PolicingRedefined.Engine;
    using PolicingRedefined.Engine.Entities;
    using PolicingRedefined.Engine.Natives;
    using PolicingRedefined.Engine.Utility.Extensions;
    using PolicingRedefined.Engine.Utility.Helpers;
    using Rage;

    public sealed class BackupVehicleDivisionPed : BackupVehicleDivisionComponent, IRandomizable
    {
        #region Fields

        /// <summary>
        /// Unset marker for int settings. Fields start at it, so an omitted attribute keeps it, the
        /// Specified properties skip writing it, and SetVariation and SetProp leave the game's
        /// default for it.
        /// </summary>
        private const int DefaultInvalidInt = -1;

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

        /// <summary>
        /// Flags are written only when true, so false and an omitted attribute look the same in the
        /// written output.
        /// </summary>
        [XmlIgnore]
        public bool IsRainOutfitSpecified { get { return this.IsRainOutfit; } }

        [XmlIgnore]
        public bool IsSnowOutfitSpecified { get { return this.IsSnowOutfit; } }

        /// <summary>
        /// Any value other than -1 is written, including 0, which SetVariation treats like unset
        /// but SetProp uses to clear a prop.
        /// </summary>
        [XmlIgnore]
        public bool ComponentFaceSpecified { get { return this.ComponentFace != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool TextureFaceSpecified { get { return this.TextureFace != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool ComponentBeardSpecified { get { return this.ComponentBeard != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool TextureBeardSpecified { get { return this.TextureBeard != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool ComponentHairSpecified { get { return this.ComponentHair != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool TextureHairSpecified { get { return this.TextureHair != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool ComponentShirtOverlaySpecified { get { return this.ComponentShirtOverlay != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool TextureShirtOverlaySpecified { get { return this.TextureShirtOverlay != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool ComponentShirtSpecified { get { return this.ComponentShirt != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool TextureShirtSpecified { get { return this.TextureShirt != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool ComponentDecalsSpecified { get { return this.ComponentDecals != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool TextureDecalsSpecified { get { return this.TextureDecals != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool ComponentAccessoriesSpecified { get { return this.ComponentAccessories != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool TextureAccessoriesSpecified { get { return this.TextureAccessories != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool ComponentPantsSpecified { get { return this.ComponentPants != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool TexturePantsSpecified { get { return this.TexturePants != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool ComponentShoesSpecified { get { return this.ComponentShoes != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool TextureShoesSpecified { get { return this.TextureShoes != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool ComponentEyesSpecified { get { return this.ComponentEyes != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool TextureEyesSpecified { get { return this.TextureEyes != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool ComponentTasksSpecified { get { return this.ComponentTasks != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool TextureTasksSpecified { get { return this.TextureTasks != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool ComponentHandsSpecified { get { return this.ComponentHands != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool TextureHandsSpecified { get { return this.TextureHands != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool RandomizePropsSpecified { get { return this.RandomizeProps; } }

        [XmlIgnore]
        public bool PropGlassesSpecified { get { return this.PropGlasses != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool TextureGlassesSpecified { get { return this.TextureGlasses != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool PropHatSpecified { get { return this.PropHat != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool TextureHatSpecified { get { return this.TextureHat != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool PropEarsSpecified { get { return this.PropEars != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool TextureEarsSpecified { get { return this.TextureEars != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool PropWatchSpecified { get { return this.PropWatch != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool TextureWatchSpecified { get { return this.TextureWatch != DefaultInvalidInt; } }

        [XmlIgnore]
        public bool HasMaskSpecified { get { return this.HasMask; } }

        /// <summary>
        /// Armor is written only when positive, the same test Spawn uses before adding it.
        /// </summary>
        [XmlIgnore]
        public bool AddArmorSpecified { get { return this.AddArmor > 0; } }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates a new ped and applies the configured settings before returning it.
        /// </summary>
        /// <param name="location">
        /// The location where the ped will be spawned.
        /// </param>
        /// <param name="vehicleToWarpInto">
        /// The vehicle to warp into if not <c>null</c>.
        /// </param>
        /// <param name="seat">
        /// The vehicle seat to warp into.
        /// </param>
        /// <returns>
        /// A <see cref="Rage.Ped"/> instance with the configured settings.
        /// </returns>
        internal Rage.Ped Spawn(Location location, Rage.Vehicle vehicleToWarpInto = null, int seat = -1)
        {
            // The model is built from the element text and fully loaded before the spawn call uses
            // it.
            var model = new Rage.Model(this.ModelName);
            model.LoadAndWait();

            // Cannot use the non-safe spawn method since we need to wait for the ped to exist.
            var ped = SpawnHelper.SpawnPedSafe(location.Position, model, location.Heading, true);

            // Runs only for MP models and before every SetVariation call, so any configured slot
            // is set after the randomized look; HasMask is handed to it unchanged.
            if (model.IsMpModel())
            {
                HeadBlendHelper.RandomizeMpAppearance(ped, this.HasMask);
            }

            // Each config pair goes to the slot named in its call: for example, ComponentEyes
            // feeds Teeth, ComponentAccessories feeds Special, ComponentTasks feeds Special2 and
            // ComponentShirtOverlay feeds Jbib. Unset pairs return early, so their slots keep
            // whatever the spawn or the MP randomization gave them.
            SetVariation(ped, PedClothingComp.Head, this.ComponentFace, this.TextureFace);
            SetVariation(ped, PedClothingComp.Beard, this.ComponentBeard, this.TextureBeard);
            SetVariation(ped, PedClothingComp.Hair, this.ComponentHair, this.TextureHair);
            SetVariation(ped, PedClothingComp.Torso, this.ComponentShirt, this.TextureShirt);
            SetVariation(ped, PedClothingComp.Legs, this.ComponentPants, this.TexturePants);
            SetVariation(ped, PedClothingComp.Hands, this.ComponentHands, this.TextureHands);
            SetVariation(ped, PedClothingComp.Feet, this.ComponentShoes, this.TextureShoes);
            SetVariation(ped, PedClothingComp.Teeth, this.ComponentEyes, this.TextureEyes);
            SetVariation(ped, PedClothingComp.Special, this.ComponentAccessories, this.TextureAccessories);
            SetVariation(ped, PedClothingComp.Special2, this.ComponentTasks, this.TextureTasks);
            SetVariation(ped, PedClothingComp.Decal, this.ComponentDecals, this.TextureDecals);
            SetVariation(ped, PedClothingComp.Jbib, this.ComponentShirtOverlay, this.TextureShirtOverlay);

            // Random props are rolled before the explicit SetProp calls, so a configured hat,
            // glasses, ears or watch value is applied after the random pass.
            if (this.RandomizeProps)
            {
                ped.RandomizeProps();
            }

            SetProp(ped, PedClothingProp.Head, this.PropHat, this.TextureHat);
            SetProp(ped, PedClothingProp.Eyes, this.PropGlasses, this.TextureGlasses);
            SetProp(ped, PedClothingProp.Ears, this.PropEars, this.TextureEars);
            SetProp(ped, PedClothingProp.LeftWrist, this.PropWatch, this.TextureWatch);

            // Adds to the ped's current armor rather than replacing it; an AddArmor of 0 or less
            // is skipped.
            if (this.AddArmorSpecified)
            {
                ped.Armor += this.AddArmor;
            }

            // Warps only when the vehicle passes Exists and the requested seat is free; otherwise
            // the ped stays at the spawn point and is still returned.
            if (vehicleToWarpInto.Exists() && vehicleToWarpInto.IsSeatFree(seat))
            {
                ped.WarpIntoVehicle(vehicleToWarpInto, seat);
            }

            return ped;
        }

        /// <summary>
        /// Config numbers are one-based. A drawable of 0 or less returns early and keeps the
        /// default, and drawable 3 becomes index 2. The texture becomes max(0, t - 1), so an unset
        /// -1, 0 or 1 all give texture 0, while 4 gives 3.
        /// </summary>
        private static void SetVariation(Rage.Ped ped, PedClothingComp componentId, int drawableId, int textureId)
        {
            if (drawableId - 1 < default(int))
            {
                return; // Using Default
            }

            // A throwing variation call is caught and logged with the raw config numbers, so one
            // bad slot does not stop the remaining slots or the spawn.
            try
            {
                ped.SetVariation(componentId, drawableId - 1, Math.Max(0, textureId - 1));
            }
            catch (Exception)
            {
                Logger.LogWarn($"Failed to set component '{componentId}' (DrawableId: {drawableId}; TextureId: {textureId}) for ped '{ped.Model.Name}'.");
            }
        }

        /// <summary>
        /// Props read the drawable with one more case than components. Below 0 keeps the default,
        /// exactly 0 clears the prop, and n above 0 sets index n - 1 with texture max(0, t - 1).
        /// For example, prop_hats=2 with no tex_hats sets hat index 1, texture 0.
        /// </summary>
        private static void SetProp(Rage.Ped ped, PedClothingProp propId, int drawableId, int textureId)
        {
            if (drawableId < default(int))
            {
                return; // Using Default;
            }

            try
            {
                // Zero is checked inside the try, so a failing clear is logged the same way as a
                // failing set.
                if (drawableId == default(int))
                {
                    NativeFunctions.ClearPedProp(ped, propId);
                    return; // Clearing Prop
                }

                NativeFunctions.SetPedPropIndex(ped, propId, drawableId - 1, Math.Max(0, textureId - 1));
            }
            catch (Exception)
            {
                Logger.LogWarn($"Failed to set prop '{propId}' (DrawableId: {drawableId}; TextureId: {textureId}) for ped '{ped.Model.Name}'.");
            }
        }

        /// <summary>
        /// Empty because Spawn reads the fields directly and needs no prepared state.
        /// </summary>
        internal override void Finish()
        {
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// Element text, handed to Rage.Model as the model name in Spawn.
        /// </summary>
        [XmlText]
        public string ModelName;

        [XmlAttribute("rain_outfit")]
        public bool IsRainOutfit;

        [XmlAttribute("snow_outfit")]
        public bool IsSnowOutfit;

        /// <summary>
        /// Component and texture values here are one-based; SetVariation shows how -1, 0 and larger
        /// numbers are applied.
        /// </summary>
        [XmlAttribute("comp_face")]
        public int ComponentFace = DefaultInvalidInt;

        [XmlAttribute("tex_face")]
        public int TextureFace = DefaultInvalidInt;

        [XmlAttribute("comp_beard")]
        public int ComponentBeard = DefaultInvalidInt;

        [XmlAttribute("tex_beard")]
        public int TextureBeard = DefaultInvalidInt;

        [XmlAttribute("comp_hair")]
        public int ComponentHair = DefaultInvalidInt;

        [XmlAttribute("tex_hair")]
        public int TextureHair = DefaultInvalidInt;

        [XmlAttribute("comp_shirtoverlay")]
        public int ComponentShirtOverlay = DefaultInvalidInt;

        [XmlAttribute("tex_shirtoverlay")]
        public int TextureShirtOverlay = DefaultInvalidInt;

        [XmlAttribute("comp_shirt")]
        public int ComponentShirt = DefaultInvalidInt;

        [XmlAttribute("tex_shirt")]
        public int TextureShirt = DefaultInvalidInt;

        [XmlAttribute("comp_decals")]
        public int ComponentDecals = DefaultInvalidInt;

        [XmlAttribute("tex_decals")]
        public int TextureDecals = DefaultInvalidInt;

        [XmlAttribute("comp_accessories")]
        public int ComponentAccessories = DefaultInvalidInt;

        [XmlAttribute("tex_accessories")]
        public int TextureAccessories = DefaultInvalidInt;

        [XmlAttribute("comp_pants")]
        public int ComponentPants = DefaultInvalidInt;

        [XmlAttribute("tex_pants")]
        public int TexturePants = DefaultInvalidInt;

        [XmlAttribute("comp_shoes")]
        public int ComponentShoes = DefaultInvalidInt;

        [XmlAttribute("tex_shoes")]
        public int TextureShoes = DefaultInvalidInt;

        [XmlAttribute("comp_eyes")]
        public int ComponentEyes = DefaultInvalidInt;

        [XmlAttribute("tex_eyes")]
        public int TextureEyes = DefaultInvalidInt;

        [XmlAttribute("comp_tasks")]
        public int ComponentTasks = DefaultInvalidInt;

        [XmlAttribute("tex_tasks")]
        public int TextureTasks = DefaultInvalidInt;

        [XmlAttribute("comp_hands")]
        public int ComponentHands = DefaultInvalidInt;

        [XmlAttribute("tex_hands")]
        public int TextureHands = DefaultInvalidInt;

        /// <summary>
        /// When true, Spawn calls RandomizeProps on the ped before applying the four configured
        /// props.
        /// </summary>
        [XmlAttribute("random_props")]
        public bool RandomizeProps = false;

        /// <summary>
        /// Prop drawables also accept 0, which SetProp turns into clearing that prop slot.
        /// </summary>
        [XmlAttribute("prop_glasses")]
        public int PropGlasses = DefaultInvalidInt;

        [XmlAttribute("tex_glasses")]
        public int TextureGlasses = DefaultInvalidInt;

        [XmlAttribute("prop_hats")]
        public int PropHat = DefaultInvalidInt;

        [XmlAttribute("tex_hats")]
        public int TextureHat = DefaultInvalidInt;

        [XmlAttribute("prop_ears")]
        public int PropEars = DefaultInvalidInt;

        [XmlAttribute("tex_ears")]
        public int TextureEars = DefaultInvalidInt;

        [XmlAttribute("prop_watches")]
        public int PropWatch = DefaultInvalidInt;

        [XmlAttribute("tex_watches")]
        public int TextureWatch = DefaultInvalidInt;

        /// <summary>
        /// Only read for MP models, where Spawn passes it to RandomizeMpAppearance.
        /// </summary>
        [XmlAttribute("has_mask")]
        public bool HasMask;

        /// <summary>
        /// Stays 0 when omitted, which is neither written nor applied.
        /// </summary>
        [XmlAttribute("add_armor")]
        public int AddArmor;

        #endregion Fields
    }
}
