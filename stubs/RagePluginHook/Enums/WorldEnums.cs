// Stand-in for RagePluginHook's Rage API: enums about the world (trace flags, blip sprites).
using System;

namespace Rage;

/// <summary>What a world trace (shape test) collides with, valued as GTA's shape-test flags.</summary>
[Flags]
public enum TraceFlags
{
    None = 0,
    IntersectWorld = 1,
    IntersectVehicles = 2,
    IntersectPeds = 8,
    IntersectObjects = 16,
    IntersectEverything = -1,
}

/// <summary>Blip icons, valued as GTA's radar sprite ids; the plug-in also casts other ids to this type.</summary>
public enum BlipSprite
{
    Standard = 1,
    Car = 225,
    AssaultEnemy = 303,
}
