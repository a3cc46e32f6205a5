// Stand-in for DamageTrackerLib: what a ped's damage was made of (weapon, its group and type, the limb hit).
using System.Collections.Generic;

namespace DamageTrackerLib.DamageInfo;

// Weapon hashes the plug-in names, under the game's names and under readable ones.
public enum WeaponHash : uint
{
    WEAPON_ANIMAL = 4194021054u,
    WEAPON_VEHICLE = 560322790u,
    WEAPON_SLAM = 1267052472u,
    WEAPON_RUN_OVER_BY_CAR = 2741846334u,
    WEAPON_RAMMED_BY_CAR = 133987706u,
    WEAPON_BATTLEAXE = 3441901897u,
    WEAPON_DAGGER = 2460120199u,
    WEAPON_HATCHET = 4191993645u,
    WEAPON_KNIFE = 2578778090u,
    WEAPON_MACHETE = 3713923289u,
    WEAPON_SWITCHBLADE = 3756226112u,
    WEAPON_STICKYBOMB = 741814745u,
    WEAPON_PIPEBOMB = 3125143736u,
    WEAPON_GRENADE = 2481070269u,
    WEAPON_GRENADELAUNCHER = 2726580491u,
    WEAPON_MOLOTOV = 615608432u,
    WEAPON_BZGAS = 2694266206u,
    WEAPON_BAT = 2508868239u,
    WEAPON_CROWBAR = 2227010557u,
    WEAPON_GOLFCLUB = 1141786504u,
    WEAPON_FLASHLIGHT = 2343591895u,
    WEAPON_FLARE = 1233104067u,
    WEAPON_KNUCKLE = 3638508604u,
    WEAPON_NIGHTSTICK = 1737195953u,
    WEAPON_HAMMER = 1317494643u,
    WEAPON_PISTOL = 453432689u,
    Fall = 3452007600u,
    Drowning = 4284007675u,
    DrowningInVehicle = 1936677264u,
    RammedByCar = WEAPON_RAMMED_BY_CAR,
    RunOverByCar = WEAPON_RUN_OVER_BY_CAR,
    Unarmed = 2725352035u,
    Knuckle = WEAPON_KNUCKLE,
    Animal = WEAPON_ANIMAL,
    Cougar = 148160082u,
    Molotov = WEAPON_MOLOTOV,
    PetrolCan = 883325847u,
    Fire = 3750660587u,
    Generic = 2059320516u,
}

public enum DamageGroup
{
    Unknown,
    Melee,
    SmAmmo,
    Explosive,
    Fire,
    Fall,
    Vehicle,
    Animal,
    Drowning,
    Electric,
}

public enum DamageType
{
    Unknown,
    Melee,
    MeleeHeavy,
    Knife,
    Bullet,
    MG,
    ManualMG,
    SMG,
    Shotgun,
    Sniper,
    RifleScope,
    Burn,
    Fall,
    Explosive,
    CompactPistol,
    CompactRifle,
    PetrolCan,
    Propane,
    PipeBomb,
    GasCan,
    FireExtinguisher,
    Blunt,
    FireGrenade,
    InvalidGrenade,
    Flare,
    DotNet,
    Splat,
    Vehicle,
    Heli,
    PAK47,
    Underwater,
    Animal,
    RPG,
    Electric,
}

public enum Limb
{
    Unknown,
    Head,
    Chest,
    Stomach,
    Arm,
    Leg,
}

public sealed class WeaponDamageInfo
{
    private static readonly Dictionary<uint, (DamageGroup Group, DamageType Type)> Weapons = new();

    static WeaponDamageInfo()
    {
        Add(DamageGroup.SmAmmo, DamageType.Bullet, "PISTOL", "COMBATPISTOL", "APPISTOL", "PISTOL50", "HEAVYPISTOL", "SNSPISTOL", "REVOLVER",
            "CARBINERIFLE", "ASSAULTRIFLE", "SPECIALCARBINE", "ADVANCEDRIFLE", "BULLPUPRIFLE");
        Add(DamageGroup.SmAmmo, DamageType.SMG, "SMG", "MICROSMG", "ASSAULTSMG", "COMBATPDW");
        Add(DamageGroup.SmAmmo, DamageType.MG, "MG", "COMBATMG");
        Add(DamageGroup.SmAmmo, DamageType.Shotgun, "PUMPSHOTGUN", "SAWNOFFSHOTGUN", "ASSAULTSHOTGUN", "BULLPUPSHOTGUN");
        Add(DamageGroup.SmAmmo, DamageType.Sniper, "SNIPERRIFLE", "HEAVYSNIPER", "MARKSMANRIFLE");
        Add(DamageGroup.Melee, DamageType.Melee, "UNARMED", "KNUCKLE");
        Add(DamageGroup.Melee, DamageType.MeleeHeavy, "BAT", "CROWBAR", "GOLFCLUB", "HAMMER", "NIGHTSTICK", "FLASHLIGHT");
        Add(DamageGroup.Melee, DamageType.Knife, "KNIFE", "DAGGER", "SWITCHBLADE", "MACHETE", "HATCHET", "BATTLEAXE", "BOTTLE");
        Add(DamageGroup.Explosive, DamageType.Explosive, "GRENADE", "STICKYBOMB", "GRENADELAUNCHER", "EXPLOSION");
        Add(DamageGroup.Explosive, DamageType.PipeBomb, "PIPEBOMB");
        Add(DamageGroup.Explosive, DamageType.RPG, "RPG");
        Add(DamageGroup.Fire, DamageType.Burn, "MOLOTOV", "FIRE");
        Add(DamageGroup.Fire, DamageType.PetrolCan, "PETROLCAN");
        Add(DamageGroup.Fall, DamageType.Fall, "FALL");
        Add(DamageGroup.Vehicle, DamageType.Vehicle, "RUN_OVER_BY_CAR", "RAMMED_BY_CAR", "VEHICLE");
        Add(DamageGroup.Animal, DamageType.Animal, "ANIMAL", "COUGAR");
        Add(DamageGroup.Drowning, DamageType.Underwater, "DROWNING", "DROWNING_IN_VEHICLE");
        Add(DamageGroup.Electric, DamageType.Electric, "STUNGUN");
    }

    private static void Add(DamageGroup group, DamageType type, params string[] weapons)
    {
        foreach (string weapon in weapons) Weapons[Joaat("WEAPON_" + weapon)] = (group, type);
    }

    // The game's name hash (Jenkins one-at-a-time over the lower-case name).
    public static uint Joaat(string name)
    {
        uint hash = 0;
        foreach (char c in name.ToLowerInvariant())
        {
            hash += c;
            hash += hash << 10;
            hash ^= hash >> 6;
        }
        hash += hash << 3;
        hash ^= hash >> 11;
        hash += hash << 15;
        return hash;
    }

    public WeaponDamageInfo(uint weaponHash)
    {
        Hash = (WeaponHash)weaponHash;
        if (Weapons.TryGetValue(weaponHash, out var info))
        {
            Group = info.Group;
            Type = info.Type;
        }
    }

    public WeaponHash Hash { get; }
    public DamageGroup Group { get; }
    public DamageType Type { get; }
}

public sealed class BoneDamageInfo
{
    public BoneDamageInfo(Limb limb)
    {
        Limb = limb;
    }

    public Limb Limb { get; }
}

public sealed class PedDamageInfo
{
    public PedDamageInfo(int damage, WeaponDamageInfo weaponInfo, BoneDamageInfo boneInfo)
    {
        Damage = damage;
        WeaponInfo = weaponInfo;
        BoneInfo = boneInfo;
    }

    public int Damage { get; }
    public WeaponDamageInfo WeaponInfo { get; }
    public BoneDamageInfo BoneInfo { get; }
}
