/*
 * Wraps a spawned Rage.Object with a name and the ped it belongs to, and keeps PropHandler's
 * registry in step with it: every constructor registers the wrapper, and Delete unregisters it
 * before removing the game object. Static factories choose a model and spawn it. For hand or body
 * props they then attach the object to a bone of the given ped, using fixed offsets or offsets
 * read from settings. Models and offsets backed by PRSettingsHolder are read on each call, so
 * changed settings apply to the next prop spawned. Distance queries and the implicit conversion
 * are passed on to the underlying object.
 */
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Settings;
using Rage;
using Logger = PolicingRedefined.Engine.Logger;

namespace PolicingRedefined.Engine.Entities;

/// <summary>
/// A basic prop that combines the series of Rage.Object props into one PR.Prop that can be assigned to a quadruped, person or Vector3.
/// </summary>
internal sealed class Prop : ISpatial
{
    /// <summary>
    /// Comes from the model name, or from the string given to the wrapping constructor. It appears
    /// in the debug log lines here and in PropHandler.
    /// </summary>
    internal readonly string Name;

    internal Rage.Object PropObject { get; set; }

    /// <summary>
    /// Set by the factories that attach the prop to a ped. The plain constructors leave it null.
    /// </summary>
    internal Ped PedAssociated { get; set; }

    internal bool IsPersistent { get; set; }

    #region Spawnable Props

    private static readonly Model FemaleFrontCuffModel =
        "prop_cs_cuffs_01"; //This has a very small hitbox meaning you can easily shoot the cuffs off. Might need more investigation.

    private static readonly Model MaleFrontCuffModel =
        "ba_prop_battle_cuffs"; //This has a massive hitbox so we use this if its possible. (Players will still get a wanted level tho)

    /// <summary>
    /// Each offset and rotation pair is passed to AttachEntityToEntity as the position and rotation
    /// relative to the chosen bone. Each pair belongs to the model picked for that sex.
    /// </summary>
    private static readonly Vector3 MaleFrontCuffsOffset = new(0.02f, 0.02f, 0.07f);

    private static readonly Vector3 MaleFrontCuffsRotation = new(0f, 90f, 0f);

    private static readonly Vector3 FemaleFrontCuffsOffset = new(0.04f, 0.01f, 0.035f);

    private static readonly Vector3 FemaleFrontCuffsRotation = new(-180f, -90f, -20f);



    private static readonly Model FemaleRearCuffModel =
        "prop_cs_cuffs_01";  //This has a very small hitbox meaning you can easily shoot the cuffs off. Might need more investigation.

    private static readonly Model MaleRearCuffModel =
        "p_cs_cuffs_02_s";  //This should have a large box

    private static readonly Vector3 MaleRearCuffsOffset = new(0.025f, 0.055f, 0.019f);

    private static readonly Vector3 MaleRearCuffsRotation = new(114f, 77f, 0f);

    private static readonly Vector3 FemaleRearCuffsOffset = new(-0.022f, 0.033f, 0.051f);

    private static readonly Vector3 FemaleRearCuffsRotation = new(-70f, 128f, 20f);



    private static readonly Vector3 CuffGrabOffset = new(0.12f, 0.03f, 0f); //The Cuff grab and offsets havent been solid down but is very rough for the forward cuffing

    private static readonly Vector3 CuffGrabRotation = new(0f, -25f, 96f);



    /// <summary>
    /// These settings-backed properties are evaluated on every access rather than fixed when the
    /// class loads, unlike the readonly fields above.
    /// </summary>
    private static Model BreathalyzerModel => PRSettingsHolder.PSettings.BreathalyzerProp;

    private static Vector3 BreathalyzerOffset => PRSettingsHolder.PSettings.BreathalyzerOffset;

    private static Vector3 BreathalyzerRotation => PRSettingsHolder.PSettings.BreathalyzerRotation;



    private static Model DrugSwabModel => PRSettingsHolder.PSettings.DrugSwabProp;

    private static Vector3 DrugSwabOffset => PRSettingsHolder.PSettings.DrugSwabOffset;

    private static Vector3 DrugSwabRotation => PRSettingsHolder.PSettings.DrugSwabRotation;



    private static Model IdCardModel => PRSettingsHolder.PSettings.IdCardProp;



    private static Model DriversLicenseModel => PRSettingsHolder.PSettings.DLCardProp;



    private static Model VehicleDocumentModel => PRSettingsHolder.PSettings.VehicleDocumentProp;



    private static Model CitationModel => PRSettingsHolder.PSettings.CitationProp;

    private static readonly Model PencilModel = "prop_pencil_01";

    private static readonly Model GunCaseModel = "w_am_case";

    private static readonly Vector3 GunCaseOffset = new(0.037f, 0.020f, -0.02f);

    private static readonly Vector3 GunCaseRotation = new(129f, -89f, -4f);

    private static readonly Model TrafficConeModel = "prop_roadcone02a";
    /// <summary>
    /// Front and rear cuffs both attach to the cuffed ped's left hand bone; only the model, offset
    /// and rotation differ.
    /// </summary>
    private const PedBoneId CuffsBone = PedBoneId.LeftHand;



    private static Model FlashlightModel => PRSettingsHolder.PSettings.FlashlightProp;

    private static Vector3 FlashlightOffset => PRSettingsHolder.PSettings.FlashlightOffset;

    private static Vector3 FlashlightRotation => PRSettingsHolder.PSettings.FlashlightRotation;



    private static Model MedBagModel => PRSettingsHolder.PSettings.MedBagProp;

    private static Vector3 MedBagOffset => PRSettingsHolder.PSettings.MedBagOffset;

    private static Vector3 MedBagRotation => PRSettingsHolder.PSettings.MedBagRotation;



    private static Model StretcherModel => PRSettingsHolder.PSettings.StretcherProp;

    private static Vector3 StretcherOffset => PRSettingsHolder.PSettings.StretcherRearOffset;

    private static Vector3 StretcherRotation => PRSettingsHolder.PSettings.StretcherRearRotation;
    


    private static Model BodyBagModel => PRSettingsHolder.PSettings.BodyBagProp;

    private static Vector3 BodyBagOffset => PRSettingsHolder.PSettings.BodyBagRearOffset;

    private static Vector3 BodyBagRotation => PRSettingsHolder.PSettings.BodyBagRearRotation;
    #endregion Spawnable Props

    /// <summary>
    /// Both reading and writing go straight to PropObject, so the value is the live game position.
    /// </summary>
    public Vector3 Position { get => PropObject.Position; set => PropObject.Position = value; }

    /// <summary>
    ///     Defines a Prop object with PedAssociatedId
    /// </summary>
    /// <param name="model"></param>
    internal Prop(Model model)
    {
        // LoadAndWait waits until the model is loaded, so the first use of a model can take
        // several ticks.
        if (!model.IsLoaded)
        {
            model.LoadAndWait();
        }

        Name = model.Name;
        // Spawned at Vector3.Zero. The attaching factories then move it onto a bone, while the
        // non-attaching ones return it at the origin for the caller to place.
        PropObject = SpawnHelper.SpawnObjectSafe(Vector3.Zero, model);
        // Registered after PropObject is assigned, so a later Delete pass from the registry
        // reaches the spawned object.
        PropHandler.RegisterProp(this);
        Logger.LogDebug("Spawned prop: " + Name + ".");
    }

    /// <summary>
    ///     Defines a Prop object with PedAssociatedId at a given position
    /// </summary>
    /// <param name="model"></param>
    /// <param name="position"></param>
    /// <param name="heading"></param>
    internal Prop(Model model, Vector3 position, float heading = 0f)
    {
        if (!model.IsLoaded)
        {
            model.LoadAndWait();
        }

        Name = model.Name;
        // Same steps as above, but the object spawns at the given position and heading.
        // Flashlight, MedBag, Stretcher and BodyBag use this so the prop appears beside the ped
        // before it is attached.
        PropObject = SpawnHelper.SpawnObjectSafe(position, model, heading);
        PropHandler.RegisterProp(this);
        Logger.LogDebug("Spawned prop: " + Name + ".");
    }

    /// <summary>
    /// Wraps an object that already exists: no model is loaded or spawned. Marking it persistent
    /// stops the game from cleaning it up while this wrapper holds it.
    /// </summary>
    internal Prop(Rage.Object obj, string modelName)
    {
        Name = modelName;
        PropObject = obj;
        PropObject.IsPersistent = true;
        PropHandler.RegisterProp(this);
        Logger.LogDebug("Spawned prop: " + Name + ".");
    }

    #region Methods

    internal void Delete()
    {
        // Unregisters first, so the registry drops this wrapper even if the object is already
        // gone. The Exists check avoids deleting an object that has already been removed.
        PropHandler.UnregisterProp(this);
        if (PropObject.Exists())
        {
            PropObject.Delete();
        }
    }

    #endregion Methods

    #region Distance To Natively

    public float DistanceTo(Vector3 position)
    {
        return PropObject.DistanceTo(position);
    }

    public float DistanceTo(ISpatial spatialObject)
    {
        return PropObject.DistanceTo(spatialObject);
    }

    public float DistanceTo2D(Vector3 position)
    {
        return PropObject.DistanceTo2D(position);
    }

    public float DistanceTo2D(ISpatial spatialObject)
    {
        return PropObject.DistanceTo2D(spatialObject);
    }

    public float TravelDistanceTo(Vector3 position)
    {
        return PropObject.TravelDistanceTo(position);
    }

    public float TravelDistanceTo(ISpatial spatialObject)
    {
        return PropObject.TravelDistanceTo(spatialObject);
    }

    #endregion Distance To Natively

    #region Conversion

    /// <summary>
    /// Lets a Prop be passed where a Rage.Object is expected by returning PropObject as it is.
    /// </summary>
    public static implicit operator Rage.Object(Prop value)
    {
        return value.PropObject;
    }

    #endregion Conversion





    #region Cuff & Detain Functions

    internal static Prop FrontCuffs(Ped ped) //Used as temps for the checks, this is the cuffs you can see and interact with
    {
        Prop prop;
        // Male peds get the male model and offsets and every other ped gets the female set; for
        // example, a male ped gets MaleFrontCuffModel placed at (0.02, 0.02, 0.07) from the left
        // hand, rotated 90 degrees on Y.
        if (ped.IsMale)
        {
            prop = new Prop(MaleFrontCuffModel);
            NativeFunctions.AttachEntityToEntity(prop.PropObject, ped, ped.GetBoneIndex(CuffsBone), MaleFrontCuffsOffset,
                MaleFrontCuffsRotation);
        }
        else
        {
            prop = new Prop(FemaleFrontCuffModel);
            NativeFunctions.AttachEntityToEntity(prop.PropObject, ped, ped.GetBoneIndex(CuffsBone), FemaleFrontCuffsOffset,
                FemaleFrontCuffsRotation);
        }

        // The cuff factories record the cuffed ped here, not the officer, and set it after
        // attaching.
        prop.PedAssociated = ped;

        return prop;
    }

    /// <summary>
    /// Makes the same sex-based choice as FrontCuffs, but with the rear models and offsets, still
    /// on the left hand bone.
    /// </summary>
    internal static Prop RearCuffs(Ped ped)
    {
        Prop prop;
        if (ped.IsMale)
        {
            prop = new Prop(MaleRearCuffModel);
            NativeFunctions.AttachEntityToEntity(prop.PropObject, ped, ped.GetBoneIndex(CuffsBone), MaleRearCuffsOffset,
                MaleRearCuffsRotation);
        }
        else
        {
            prop = new Prop(FemaleRearCuffModel);
            NativeFunctions.AttachEntityToEntity(prop.PropObject, ped, ped.GetBoneIndex(CuffsBone), FemaleRearCuffsOffset,
                FemaleRearCuffsRotation);
        }

        prop.PedAssociated = ped;

        return prop;
    }

    #endregion Cuff & Detain Functions

    #region General Props

    /// <summary>
    ///     Creates a generic text card that can be attached to the player.
    /// </summary>
    internal static Prop GenericIdentificationCard()
    {
        // The card, license, document, citation, pencil and cone factories spawn at the origin,
        // attach nothing and leave PedAssociated null.
        return new Prop(IdCardModel);
    }

    internal static Prop DriversLicenseCard()
    {
        return new Prop(DriversLicenseModel);
    }

    internal static Prop VehicleDocumentation()
    {
        return new Prop(VehicleDocumentModel);
    }

    internal static Prop Citation()
    {
        return new Prop(CitationModel);
    }

    internal static Prop TrafficCone()
    {
        return new Prop(TrafficConeModel);
    }

    internal static Prop Breathalyzer(Ped ped)
    {
        // The object initializer runs after the constructor, so the prop is already registered
        // when PedAssociated is set.
        var breathalyzerProp = new Prop(BreathalyzerModel)
        {
            PedAssociated = ped
        };

        // Attached to the right hand, with an offset and rotation read from settings at this call.
        NativeFunctions.AttachEntityToEntity(breathalyzerProp.PropObject, ped, ped.GetBoneIndex(PedBoneId.RightHand),
            BreathalyzerOffset, BreathalyzerRotation);

        return breathalyzerProp;
    }

    internal static Prop DrugSwab(Ped ped)
    {
        var drugSwabProp = new Prop(DrugSwabModel)
        {
            PedAssociated = ped
        };

        NativeFunctions.AttachEntityToEntity(drugSwabProp.PropObject, ped, ped.GetBoneIndex(PedBoneId.RightHand),
            DrugSwabOffset, DrugSwabRotation);

        return drugSwabProp;
    }

    internal static Prop Pencil()
    {
        return new Prop(PencilModel);
    }

    internal static Prop GunCase(Ped ped)
    {
        var gunCaseProp = new Prop(GunCaseModel)
        {
            PedAssociated = ped
        };
        NativeFunctions.AttachEntityToEntity(gunCaseProp.PropObject, ped, ped.GetBoneIndex(PedBoneId.RightHand),
            GunCaseOffset, GunCaseRotation);

        return gunCaseProp;
    }

    internal static Prop CuffInHands(Ped officer)
    {
        // Every officer gets the male front cuff model, whatever their sex, held in the right hand
        // at CuffGrabOffset and CuffGrabRotation.
        var cuffInHandProp = new Prop(MaleFrontCuffModel);
        cuffInHandProp.PedAssociated = officer;
        NativeFunctions.AttachEntityToEntity(cuffInHandProp.PropObject, officer,
            officer.GetBoneIndex(PedBoneId.RightHand), CuffGrabOffset, CuffGrabRotation);

        return cuffInHandProp;
    }
    #endregion General Props

    #region Helper Functions

    internal static Prop Flashlight(Ped ped)
    {
        // Spawns at the ped's position instead of the origin, then attaches to the right hand.
        var flashLightProp = new Prop(FlashlightModel, ped.Position)
        {
            PedAssociated = ped
        };
        NativeFunctions.AttachEntityToEntity(flashLightProp.PropObject, ped, ped.GetBoneIndex(PedBoneId.RightHand),
            FlashlightOffset, FlashlightRotation);

        return flashLightProp;
    }

    /// <summary>
    /// A medical bag.<br></br>
    /// If the prop isn't null or is an existent entity, it will attach that object instead.
    /// </summary>
    /// <param name="ped"></param>
    /// <param name="prop"></param>
    /// <returns></returns>
    internal static Prop MedBag(Ped ped, Prop prop = null)
    {
        // A null prop, or one whose object no longer exists, is replaced by a new med bag spawned
        // at the ped's position. Otherwise the given prop is reattached to this ped's left hand
        // and returned.
        if (prop == null || !prop.PropObject.Exists())
        {
            prop = new Prop(MedBagModel, ped.Position)
            {
                PedAssociated = ped
            };
        }

        NativeFunctions.AttachEntityToEntity(prop.PropObject, ped, ped.GetBoneIndex(PedBoneId.LeftHand), MedBagOffset,
            MedBagRotation);

        return prop;
    }

    internal static Prop Stretcher(Ped rearMedic)
    {
        var stretcher = new Prop(StretcherModel, rearMedic.Position)
        {
            PedAssociated = rearMedic
        };
        // Attached to the rear medic's Spine3 bone, with the rear offset and rotation from
        // settings.
        NativeFunctions.AttachEntityToEntity(stretcher.PropObject, rearMedic,
            rearMedic.GetBoneIndex(PedBoneId.Spine3), StretcherOffset, StretcherRotation);

        return stretcher;
    }

    internal static Prop BodyBag(Ped rearCoroner, Rage.Object bodyBag = null)
    {
        Prop bagProp;
        // When an existing object is passed, it is wrapped and reused. Otherwise a new body bag is
        // spawned at the coroner's position.
        if (bodyBag.Exists())
        {
            bagProp = new Prop(bodyBag, PRSettingsHolder.PSettings.BodyBagProp)
            {
                PedAssociated = rearCoroner
            };
        }
        else
        {
            bagProp = new Prop(BodyBagModel, rearCoroner.Position)
            {
                PedAssociated = rearCoroner
            };
        }

        // Both branches attach to the coroner's Spine3 bone, using the rear offset and rotation
        // from settings.
        NativeFunctions.AttachEntityToEntity(bagProp.PropObject, rearCoroner,
            rearCoroner.GetBoneIndex(PedBoneId.Spine3), BodyBagOffset, BodyBagRotation);

        return bagProp;
    }

    #endregion Helper Functions
}
