namespace PolicingRedefined.Engine.Natives
{
    /// <summary>
    /// The values are fixed hashes and are kept exactly as written. They cannot be recomputed from
    /// the member names here.
    /// </summary>
    internal enum AnimationFilter : uint
    {
        All = 88128354u,
        LeftArm = 1739926164u,
        RightArm = 3772128476u,
        Arms = 3178244104u,
        Body = 1432835604u,
        Head = 697476694u,
        HeadNeckArms = 1573924551u,
        HeadNeckLeftArm = 3177231635u,
        HeadNeckRightArm = 3921347753u,
        LOD = 23760260u,
        Spine = 2984602496u,
        SpineFeathered = 1427722700u,
        UpperOnly = 3633914286u,
        ArmsHeadNoMover = 1939917537u,
        BothArms = 384947232u,
        BothArms__NoSpine = 3386642197u,
        Grip_R_Only = 3025517114u,
        IgnoreMoverBlend = 2738335535u,
        IgnoreMoverBlendRotationOnly = 3712128530u,
        LegsOnly = 3481025304u,
        Lowerbody = 584358757u,
        MoverOnly = 2920746014u,
        NoMover = 819979025u,
        RootOnly = 1223403717u,
        RootUpperbody = 1346131177u,
        UpperBodyNoArms = 21399658u,
        UpperbodyAndIk = 4248997943u,
        UpperbodyFeathered_NoLeftArm = 4022296185u,
        UpperbodyFeathered_NoRightArm = 1931523939u,
        UpperbodyFeathered = 265147401u,
        UpperbodyNoMover = 2731780120u,
        Upperbody = 900847721u,
        Upperbody_from_Spine3 = 1383501558u,
        UpperBodyBicycleDriveby = 884640441u,
    }

    // * These values are guessed from the game's code and nothing is sure yet!
    internal enum EInverseKinematicsBone
    {
        Head = 0x1,
        Spine = 0x2,
        LeftArm = 0x3,
        RightArm = 0x4,
        LeftLeg = 0x5,
        RightLeg = 0x6,
    }

    /// <summary>
    /// Pass these flags to the "flags" bitfield of the TASK_LOOK_AT_ENTITY_NATIVE native.
    /// </summary>
    internal enum EInverseKinematicsFlags
    {
        /// <summary>
        /// The default flag option. Just make the ped look at the entity.
        /// </summary>
        Default = 0x0,

        /// <summary>
        /// The values are sequential, not single bits, so combining them collides: 0x1 | 0x2 gives
        /// 0x3, ArmTargetRelativeToIKHelper.
        /// </summary>
        ArmTargetRelativeToHandbone = 0x1,

        ArmTargetRelativeToPointhelper = 0x2,

        ArmTargetRelativeToIKHelper = 0x3,

        UseAnimationTags = 0x4,

        UseAnimationTagsAllowMode = 0x5,

        UseAnimationTagsBlockMode = 0x6,

        ArmUseOrientation = 0x7
    }

    /// <summary>
    /// The implicit values are 0 to 2, and Any is the default.
    /// </summary>
    internal enum EModeOfTransport
    {
        Any,

        OnFoot,

        Vehicle
    };

    /// <summary>
    /// The explicit values 0 to 12 index the overlay slots, so they must stay contiguous.
    /// </summary>
    internal enum HeadOverlaySlot
    {
        Blemishes = 0x0,
        FacialHair = 0x1,
        Eyebrow = 0x2,
        Aging = 0x3,
        Makeup = 0x4,
        Blusher = 0x5,
        Damage = 0x6,
        BaseDetail = 0x7,
        SkinDetail1 = 0x8,
        SkinDetail2 = 0x9,
        Body1 = 0xA,        // Also called "Sundamage"
        Body2 = 0xB,        // Also called "Chesthair"
        Body3 = 0xC
    };

    // * These are parameters for ped's tasks related to ArmIK (GOTO_ENTITY_AIMING for example)
    internal enum IkControlFlags
    {
        /// <summary>
        /// The default control flag value.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Every member is a single bit and may be combined. DisableLegIk | DisableHeadIk gives
        /// 0x5.
        /// </summary>
        DisableLegIk = 0x1,

        DisbaleArmIk = 0x2,

        DisableHeadIk = 0x4,

        DisableTorsoIk = 0x8,

        DisableTorsoReactIk = 0x10,

        UseLegAllowTags = 0x20,

        UseLegBlockTags = 0x40,

        UseArmAllowTags = 0x80,

        UseArmBlockTags = 0x100,

        ProcessWeaponHandGrip = 0x200,

        // Don't bother turning off aim IK as the gun will go wildly off target. It's better to set some of the other options below instead.

        UseFpArmLeft = 0x400,

        UseFpArmRight = 0x800,

        DisableTorsoVehicleIk = 0x1000,

        LinkedFacial = 0x2000,
    }

    /// <summary>
    /// The implicit values run 0 to 11 (Jbib), so the order is the index.
    /// </summary>
    internal enum PedClothingComp
    {
        Head,

        Beard,

        Hair,

        Torso,

        Legs,

        Hands,

        Feet,

        Teeth,

        Special,

        Special2,

        Decal,

        Jbib,
    }

    internal enum PedClothingProp
    {
        Head,

        /// <summary>
        /// Eyes is pinned to 1, and Ears through Hip follow as 2 to 8.
        /// </summary>
        Eyes = 1,

        Ears,

        Mouth,

        LeftHand,

        RightHand,

        LeftWrist,

        Wrist,

        Hip
    }

    /// <summary>
    /// The implicit values are 0 to 2, and Empty is the default.
    /// </summary>
    internal enum PlaybackType
    {
        Empty,

        SingleAnim,

        ThreeAnimBlend,
    }

    /// <summary>
    /// None = 0 is the default value.
    /// </summary>
    internal enum RampType
    {
        None,

        Hair,

        Makeup
    }

    /// <summary>
    /// Upper-case string constants. The text is used as written, so keep the exact spelling and
    /// case.
    /// </summary>
    internal static class WeatherType
    {
        internal const string ExtraSunny = "EXTRASUNNY";

        internal const string Clear = "CLEAR";

        internal const string Clouds = "CLOUDS";

        internal const string Smog = "SMOG";

        internal const string Cloudy = "CLOUDY";

        internal const string Overcast = "OVERCAST";

        internal const string Rain = "RAIN";

        internal const string Thunder = "THUNDER";

        internal const string Clearing = "CLEARING";

        internal const string Neutral = "NEUTRAL";

        internal const string SnowLight = "SNOWLIGHT";

        internal const string Snow = "SNOW";

        internal const string Blizzard = "BLIZZARD";

        internal const string XMas = "XMAS";
    }
}
