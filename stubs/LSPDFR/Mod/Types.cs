// Stand-in for LSPDFR's API: the plug-in base class, handles, pursuit attributes and event delegates.
using Rage;

namespace LSPD_First_Response.Mod.API;

public abstract class Plugin
{
    public abstract void Initialize();

    public abstract void Finally();
}

// Opaque handle of a pull-over or a pursuit.
public sealed class LHandle
{
    private static int _lastId;

    public LHandle()
    {
        Id = ++_lastId;
    }

    public int Id { get; }

    public override string ToString() => "LHandle #" + Id;
}

// How a pursued ped drives and when it gives up.
public sealed class PedPursuitAttributes
{
    public float MaxDrivingSpeed { get; set; } = 45f;
    public float MinDrivingSpeed { get; set; } = 15f;
    public float HandlingAbility { get; set; } = 1f;
    public float HandlingAbilityTurns { get; set; } = 1f;
    public float HandlingAbilityBurstTireMult { get; set; } = 1f;
    public int ExhaustionDuration { get; set; } = 5000;
    public int ExhaustionInterval { get; set; } = 30000;
    public float BurstTireSurrenderMult { get; set; } = 1f;
    public float SurrenderChanceTireBurst { get; set; } = 10f;
    public float SurrenderChanceTireBurstAndCrashed { get; set; } = 20f;
    public float SurrenderChanceCarBadlyDamaged { get; set; } = 10f;
    public float SurrenderChancePitted { get; set; } = 10f;
    public float SurrenderChancePittedAndCrashed { get; set; } = 15f;
    public float SurrenderChancePittedAndSlowedDown { get; set; } = 10f;
    public int AverageBurstTireSurrenderTime { get; set; } = 60;
    public int AverageSurrenderTime { get; set; } = 5000;
}

public delegate void OnDutyStateChangedEventHandler(bool onDuty);

public delegate void LHandleEventHandler(LHandle handle);

public delegate void PulloverEndedEventHandler(LHandle pullover, bool normalEnding);

public delegate void PedArrestedEventHandler(Ped suspect, Ped arrestingOfficer);

public delegate void PedEventHandler(Ped ped);

public delegate void TaskParkVehicleCallback(object sender, Ped driver, bool successful, bool hasTimedOut);
