/*
 * Defines the prop models and their attachment placements read from PropSettings.ini, with one
 * section per prop. Each prop has a model-name field plus Vector3 offset and rotation fields, and
 * the attribute comments name the bone and animation those values were set against. The stretcher
 * and body bag entries instead chain medics, coroners and patients to the object. Default
 * constants and static Vector3 values sit beside the fields. Loading goes through PRSettings.Load
 * with logging on, and Finish adds nothing.
 */
using PolicingRedefined.Engine.IO;
using Rage;

namespace PolicingRedefined.Settings;

/// <summary>
/// Settings for PolicingRedefined's props.
/// </summary>
[IniReflectorSection("Breathalyzer")]
[IniReflectorSection("DrugSwab")]
[IniReflectorSection("DLCard")]
[IniReflectorSection("IdCard")]
[IniReflectorSection("VehicleDocument")]
[IniReflectorSection("Citation")]
[IniReflectorSection("Flashlight")]
[IniReflectorSection("MedBag")]
[IniReflectorSection("Stretcher")]
[IniReflectorSection("BodyBag")]
internal sealed class PropSettings : PRSettings
{
    /// <summary>
    /// Default model names, one per prop. Some are shared: the DL card and ID card use the same
    /// model, and so do vehicle documents and citations.
    /// </summary>
    internal const string DefaultBreathalyzerProp = "prop_inhaler_01";
    
    internal const string DefaultDrugSwabProp = "prop_cs_nail_file";

    internal const string DefaultDLCardProp = "bkr_prop_fakeid_singledriverl";
    
    internal const string DefaultIdCardProp = "bkr_prop_fakeid_singledriverl";

    internal const string DefaultVehicleDocumentProp = "prop_cs_pamphlet_01";

    internal const string DefaultCitationProp = "prop_cs_pamphlet_01";
    
    internal const string DefaultFlashlightProp = "prop_cs_police_torch_02";

    internal const string DefaultMedBagProp = "xm_prop_x17_bag_med_01a";
    
    internal const string DefaultStretcherProp = "m23_1_prop_m31_med_table_01a";

    internal const string DefaultBodyBagProp = "xm_prop_body_bag";

    [IniReflectorValue(Comment = "Prop to use for breathalyzer.")]
    internal string BreathalyzerProp;

    /// <summary>
    /// For hand-held props these values place the prop relative to the bone named in the attribute
    /// comment, so values tuned for one bone do not carry over to another.
    /// </summary>
    [IniReflectorValue(Comment = "Offset of the breathalyzer prop. (Bone: RightHand, Anim: weapons@pistol_1h@ / aim_med_loop)")]
    internal Vector3 BreathalyzerOffset;

    [IniReflectorValue(Comment = "Rotation of the breathalyzer prop. (Bone: RightHand, Anim: weapons@pistol_1h@ / aim_med_loop)")]
    internal Vector3 BreathalyzerRotation;

    /// <summary>
    /// The drug swab shares the breathalyzer's bone and animation, so the two sets of values can be
    /// compared directly.
    /// </summary>
    [IniReflectorValue(Comment = "Prop to use for drug swab.")]
    internal string DrugSwabProp;

    [IniReflectorValue(Comment = "Offset of the drug swab prop. (Bone: RightHand, Anim: weapons@pistol_1h@ / aim_med_loop)")]
    internal Vector3 DrugSwabOffset;

    [IniReflectorValue(Comment = "Rotation of the drug swab prop. (Bone: RightHand, Anim: weapons@pistol_1h@ / aim_med_loop)")]
    internal Vector3 DrugSwabRotation;

    /// <summary>
    /// The driver's license and ID cards use the same wrist bone, the same animation and identical
    /// defaults, so editing only one makes the two cards sit differently.
    /// </summary>
    [IniReflectorValue(Comment = "Prop to use for driver's license card.")]
    internal string DLCardProp;

    [IniReflectorValue(Comment = "Offset of the driver's license card prop. (Bone: RightWrist, Anim: mp_common / givetake1_a)")]
    internal Vector3 DLCardOffset;

    [IniReflectorValue(Comment = "Rotation of the driver's license card prop. (Bone: RightWrist, Anim: mp_common / givetake1_a)")]
    internal Vector3 DLCardRotation;

    [IniReflectorValue(Comment = "Prop to use for ID card.")]
    internal string IdCardProp;

    [IniReflectorValue(Comment = "Offset of the ID card prop. (Bone: RightWrist, Anim: mp_common / givetake1_a)")]
    internal Vector3 IdCardOffset;

    [IniReflectorValue(Comment = "Rotation of the ID card prop. (Bone: RightWrist, Anim: mp_common / givetake1_a)")]
    internal Vector3 IdCardRotation;

    /// <summary>
    /// Vehicle documents are placed against the right hand with no animation named, unlike the card
    /// and citation entries.
    /// </summary>
    [IniReflectorValue(Comment = "Prop to use for vehicle documentation.")]
    internal string VehicleDocumentProp;

    [IniReflectorValue(Comment = "Offset of the vehicle documentation prop. (Bone: RightHand)")]
    internal Vector3 VehicleDocumentOffset;

    [IniReflectorValue(Comment = "Rotation of the vehicle documentation prop. (Bone: RightHand)")]
    internal Vector3 VehicleDocumentRotation;

    /// <summary>
    /// These four card fields name the VehicleDocument section explicitly, so in-vehicle card
    /// placement sits with the vehicle documentation values. They are separate from DLCardOffset
    /// and IdCardOffset, which use the right wrist.
    /// </summary>
    [IniReflectorValue("VehicleDocument", Comment = "Offset of the driver's license card prop in vehicles. (Bone: RightHand)")]
    internal Vector3 VehicleDLCardOffset;

    [IniReflectorValue("VehicleDocument", Comment = "Rotation of the driver's license card prop in vehicles. (Bone: RightHand)")]
    internal Vector3 VehicleDLCardRotation;

    [IniReflectorValue("VehicleDocument", Comment = "Offset of the ID card prop in vehicles. (Bone: RightHand)")]
    internal Vector3 VehicleIdCardOffset;

    [IniReflectorValue("VehicleDocument", Comment = "Rotation of the ID card prop in vehicles. (Bone: RightHand)")]
    internal Vector3 VehicleIdCardRotation;

    /// <summary>
    /// The citation uses the same wrist bone and animation as the cards.
    /// </summary>
    [IniReflectorValue(Comment = "Prop to use for citations.")]
    internal string CitationProp;

    [IniReflectorValue(Comment = "Offset of the citation prop. (Bone: RightWrist, Anim: mp_common / givetake1_a)")]
    internal Vector3 CitationOffset;

    [IniReflectorValue(Comment = "Rotation of the citation prop. (Bone: RightWrist, Anim: mp_common / givetake1_a)")]
    internal Vector3 CitationRotation;

    [IniReflectorValue(Comment = "Prop to use for flashlight. [CURRENTLY NOT IMPLEMENTED]")]
    internal string FlashlightProp;

    [IniReflectorValue(Comment = "Offset of the flashlight prop. (Bone: RightHand)")]
    internal Vector3 FlashlightOffset;

    [IniReflectorValue(Comment = "Rotation of the flashlight prop. (Bone: RightHand)")]
    internal Vector3 FlashlightRotation;

    /// <summary>
    /// The med bag is the only prop placed against the left hand.
    /// </summary>
    [IniReflectorValue(Comment = "Prop to use for med bag.")]
    internal string MedBagProp;

    [IniReflectorValue(Comment = "Offset of the med bag prop. (Bone: LeftHand)")]
    internal Vector3 MedBagOffset;

    [IniReflectorValue(Comment = "Rotation of the med bag prop. (Bone: LeftHand)")]
    internal Vector3 MedBagRotation;

    /// <summary>
    /// The stretcher entries form a chain: the stretcher is attached to the rear medic's chest, and
    /// the front medic and the patient are attached to the stretcher. Changing the rear values
    /// therefore moves everything attached after them.
    /// </summary>
    [IniReflectorValue(Comment = "Prop to use for stretcher.")]
    internal string StretcherProp;

    [IniReflectorValue(Comment = "Offset of the front medic attached to the stretcher object. (Anim: anim@amb@business@meth@meth_monitoring_no_work@ / turnaround_idle_v1_lazycook)")]
    internal Vector3 StretcherFrontOffset;

    [IniReflectorValue(Comment = "Rotation of the front medic attached to the stretcher object. (Anim: anim@amb@business@meth@meth_monitoring_no_work@ / turnaround_idle_v1_lazycook)")]
    internal Vector3 StretcherFrontRotation;

    [IniReflectorValue(Comment = "Offset of the stretcher attached to the rear medic. (Bone: Chest, Anim: missfam5_yoga / start_pose)")]
    internal Vector3 StretcherRearOffset;

    [IniReflectorValue(Comment = "Rotation of the stretcher attached to the rear medic. (Bone: Chest, Anim: missfam5_yoga / start_pose)")]
    internal Vector3 StretcherRearRotation;

    /// <summary>
    /// The patient plays a different animation when arrested, but one offset and rotation pair
    /// covers both cases.
    /// </summary>
    [IniReflectorValue(Comment = "Offset of the patient attached to the stretcher object. (Anim: dead / dead_b, AnimArrested: dead / dead_f)")]
    internal Vector3 StretcherPatientOffset;

    [IniReflectorValue(Comment = "Rotation of the patient attached to the stretcher object. (Anim: dead / dead_b, AnimArrested: dead / dead_f)")]
    internal Vector3 StretcherPatientRotation;

    /// <summary>
    /// The body bag entries follow the stretcher's chain, with coroners instead of medics: the bag
    /// hangs from the rear coroner and the front coroner is attached to the bag.
    /// </summary>
    [IniReflectorValue(Comment = "Prop to use for body bag.")]
    internal string BodyBagProp;

    [IniReflectorValue(Comment = "Offset of the front coroner attached to the body bag object. (Anim: anim@amb@business@meth@meth_monitoring_no_work@ / turnaround_idle_v1_lazycook)")]
    internal Vector3 BodyBagFrontOffset;

    [IniReflectorValue(Comment = "Rotation of the front coroner attached to the body bag object. (Anim: anim@amb@business@meth@meth_monitoring_no_work@ / turnaround_idle_v1_lazycook)")]
    internal Vector3 BodyBagFrontRotation;

    [IniReflectorValue(Comment = "Offset of the body bag attached to the rear coroner. (Bone: Chest, Anim: missfam5_yoga / start_pose)")]
    internal Vector3 BodyBagRearOffset;

    [IniReflectorValue(Comment = "Rotation of the body bag attached to the rear coroner. (Bone: Chest, Anim: missfam5_yoga / start_pose)")]
    internal Vector3 BodyBagRearRotation;

    /// <summary>
    /// Always loads with logging on; the file path comes from PRSettings.LoadAllSettings.
    /// </summary>
    internal PropSettings(string path) : base(path, true) { }

    internal static readonly Vector3 DefaultBreathalyzerOffset = new Vector3(0.14f, 0.05f, 0.01f);

    internal static readonly Vector3 DefaultBreathalyzerRotation = new Vector3(0, 49, 26);

    internal static readonly Vector3 DefaultDrugSwabOffset = new Vector3(0.13f, 0.03f, -0.01f);

    internal static readonly Vector3 DefaultDrugSwabRotation = new Vector3(18, 62, -13);

    internal static readonly Vector3 DefaultDLCardOffset = new Vector3(0.05f, 0, 0.01f);

    internal static readonly Vector3 DefaultDLCardRotation = new Vector3(0, 30, -10);

    /// <summary>
    /// Static initializers run in the order written, so this copy of DefaultDLCardOffset must stay
    /// below it. Moved above, it would read the zero vector.
    /// </summary>
    internal static readonly Vector3 DefaultIdCardOffset = DefaultDLCardOffset;

    internal static readonly Vector3 DefaultIdCardRotation = DefaultDLCardRotation;

    internal static readonly Vector3 DefaultVehicleDocumentOffset = new Vector3(0.19f, 0.05f, -0.03f);

    internal static readonly Vector3 DefaultVehicleDocumentRotation = new Vector3(146, 153, 26);

    /// <summary>
    /// The in-vehicle card defaults, such as (0.16, 0.05, -0.03), differ from the on-foot card
    /// default (0.05, 0, 0.01) because they are placed against a different bone.
    /// </summary>
    internal static readonly Vector3 DefaultVehicleDLCardOffset = new Vector3(0.16f, 0.05f, -0.03f);

    internal static readonly Vector3 DefaultVehicleDLCardRotation = new Vector3(16, 11, 12);

    /// <summary>
    /// The in-vehicle ID card defaults copy the in-vehicle DL card defaults and follow the same
    /// ordering rule as the on-foot pair.
    /// </summary>
    internal static readonly Vector3 DefaultVehicleIdCardOffset = DefaultVehicleDLCardOffset;

    internal static readonly Vector3 DefaultVehicleIdCardRotation = DefaultVehicleDLCardRotation;

    internal static readonly Vector3 DefaultCitationOffset = new Vector3(0.2f, 0.05f, -0.02f);

    internal static readonly Vector3 DefaultCitationRotation = new Vector3(52, -92, -157);

    internal static readonly Vector3 DefaultFlashlightOffset = new Vector3(0.08f, -0.03f, -0.04f);

    internal static readonly Vector3 DefaultFlashlightRotation = new Vector3(13, 0, -17);

    internal static readonly Vector3 DefaultMedBagOffset = new Vector3(0.42f, -0.03f, 0.03f);

    internal static readonly Vector3 DefaultMedBagRotation = new Vector3(-123, -86, -4);

    /// <summary>
    /// These values are larger than the hand-prop values, e.g. a Y of -1.23, because they place a
    /// whole medic relative to the stretcher object.
    /// </summary>
    internal static readonly Vector3 DefaultStretcherFrontOffset = new Vector3(0, -1.23f, 1.1f);

    internal static readonly Vector3 DefaultStretcherFrontRotation = new Vector3(0, 0, -167);

    internal static readonly Vector3 DefaultStretcherRearOffset = new Vector3(-1.4f, 1.24f, 0);

    internal static readonly Vector3 DefaultStretcherRearRotation = new Vector3(178, 88, 2);

    internal static readonly Vector3 DefaultStretcherPatientOffset = new Vector3(0, 0.09f, 1.99f);

    /// <summary>
    /// A zero rotation leaves the patient aligned with the stretcher object.
    /// </summary>
    internal static readonly Vector3 DefaultStretcherPatientRotation = new Vector3(0, 0, 0);

    /// <summary>
    /// The body bag defaults are close to the stretcher's, e.g. a rear rotation of (178, 87, 4)
    /// against (178, 88, 2), in line with the animations the two share.
    /// </summary>
    internal static readonly Vector3 DefaultBodyBagFrontOffset = new Vector3(0.04f, -1.4f, 0.215f);

    internal static readonly Vector3 DefaultBodyBagFrontRotation = new Vector3(0, 0, -163);

    internal static readonly Vector3 DefaultBodyBagRearOffset = new Vector3(-0.44f, 0.82f, 0);

    internal static readonly Vector3 DefaultBodyBagRearRotation = new Vector3(178, 87, 4);

    /// <summary>
    /// No post-processing: the values read from the file are used as they are.
    /// </summary>
    protected override void Finish() { }
}
