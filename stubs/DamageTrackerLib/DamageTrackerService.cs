// Stand-in for DamageTrackerLib: the service that reports every damage the world deals to a ped.
using DamageTrackerLib.DamageInfo;
using Rage;

namespace DamageTrackerLib;

public delegate void PedTookDamageDelegate(Ped victimPed, Ped attackerPed, PedDamageInfo damageInfo);

public static class DamageTrackerService
{
    public static event PedTookDamageDelegate OnPedTookDamage;

    public static bool IsRunning { get; private set; }

    public static void Start()
    {
        if (IsRunning) return;
        IsRunning = true;
        Ped.StandInDamaged += OnWorldDamagedPed;
    }

    public static void Stop()
    {
        if (!IsRunning) return;
        IsRunning = false;
        Ped.StandInDamaged -= OnWorldDamagedPed;
    }

    // The world doesn't say which bone was hit, so the limb stays Unknown; a vehicle's attack is its driver's.
    private static void OnWorldDamagedPed(Ped victim, Entity attacker, uint weaponHash, int damage)
    {
        Ped attackerPed = attacker as Ped ?? (attacker as Vehicle)?.Driver;
        var info = new PedDamageInfo(damage, new WeaponDamageInfo(weaponHash), new BoneDamageInfo(Limb.Unknown));
        OnPedTookDamage?.Invoke(victim, attackerPed, info);
    }
}

// Helpers over the damage types (the plug-in imports this class by name).
public static class DamageExtensions
{
    public static bool IsFirearm(this WeaponDamageInfo weaponInfo) => weaponInfo?.Group == DamageGroup.SmAmmo;
}
