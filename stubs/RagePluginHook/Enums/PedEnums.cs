// Stand-in for RagePluginHook's Rage API: enums about peds (bones, animation flags, relationships, weapons, firing).
using System;

namespace Rage;

/// <summary>Ped skeleton bones, valued as GTA's bone tags.</summary>
public enum PedBoneId
{
    SpineRoot = 57597,
    Pelvis = 11816,
    SKEL_Pelvis = 11816,
    Spine = 23553,
    Spine3 = 24818,
    Neck = 39317,
    Head = 31086,
    SKEL_Head = 31086,
    LeftUpperArm = 45509,
    LeftHand = 18905,
    RightHand = 57005,
    RightPhHand = 28422,
    LeftFoot = 14201,
    RightFoot = 52301,
}

/// <summary>Flags of an animation task, valued as GTA's animation flags.</summary>
[Flags]
public enum AnimationFlags
{
    None = 0,
    Loop = 1,
    StayInEndFrame = 2,
    UpperBodyOnly = 16,
    SecondaryTask = 32,
}

/// <summary>Relationship between two relationship groups, valued as GTA's.</summary>
public enum Relationship
{
    Companion = 0,
    Neutral = 3,
    Hate = 5,
}

/// <summary>Weapons, valued as GTA's joaat hash of the weapon name (e.g. joaat("WEAPON_PISTOL")).</summary>
public enum WeaponHash : uint
{
    SniperRifle = 0x05FC3C11,  // WEAPON_SNIPERRIFLE
    StunGun = 0x3656C8C1,      // WEAPON_STUNGUN
    Unarmed = 0xA2719263,      // WEAPON_UNARMED
}

/// <summary>Firing patterns, valued as GTA's joaat hash of the pattern name.</summary>
public enum FiringPattern : uint
{
    FullAuto = 0xC6EE6B4C,     // FIRING_PATTERN_FULL_AUTO
}

/// <summary>How a ped's ambient speech line is spoken.</summary>
public enum SpeechModifier
{
    Standard = 0,
    Force = 1,
}

/// <summary>State of a ped task.</summary>
public enum TaskStatus
{
    None = 0,
    InProgress = 1,
}
