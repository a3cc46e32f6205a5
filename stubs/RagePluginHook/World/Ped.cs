// Stand-in for RagePluginHook's Rage API: peds (people and animals) with seats, tasks, variation and damage.
namespace Rage;

using System;
using System.Collections.Generic;
using System.Linq;
using Rage.StandIn;

public class Ped : Entity
{
    private readonly Dictionary<int, (int drawable, int texture)> _variation = new();
    private TaskInvoker _tasks;
    private bool _ragdoll;

    public Ped(Model model, Vector3 position, float heading) : base(model, position, heading)
    {
        Inventory = new PedInventory(this);
        RelationshipGroup = new RelationshipGroup(IsMale ? "CIVMALE" : "CIVFEMALE");
        Console.WriteLine($"[ped] spawned {model.Name} #{Handle} at {position}");
    }

    /// <summary>Stand-in hook for DamageTrackerLib's stand-in and the host: raised after <see cref="StandInDamage"/>.</summary>
    public static event Action<Ped, Entity, uint, int> StandInDamaged;

    public TaskInvoker Tasks => _tasks ??= new TaskInvoker(this);
    public PedInventory Inventory { get; }
    /// <summary>Female models have "_f_" in their name (a_f_y_..., s_f_y_cop_01, mp_f_freemode_01).</summary>
    public bool IsMale => !Model.Name.ToLowerInvariant().Contains("_f_");
    public bool IsFemale => !IsMale;
    public bool IsHuman => !Model.Name.StartsWith("a_c_", StringComparison.OrdinalIgnoreCase);
    public bool IsPlayer => Player.LocalCharacter == this;
    public bool IsRagdoll { get => _ragdoll || GameLoop.Now < RagdollUntil; set { _ragdoll = value; RagdollUntil = 0; } }
    /// <summary>Game time until which SET_PED_TO_RAGDOLL keeps the ped on the ground.</summary>
    internal long RagdollUntil { get; set; }
    public bool CanRagdoll { get; set; } = true;
    public bool IsCuffed { get; set; }
    public bool IsStunned { get; set; }
    public bool IsShooting { get; set; }
    public bool IsAiming { get; set; }
    /// <summary>
    /// This is always false here, while RagePluginHook asks the game whether the ped is getting up.
    /// </summary>
    public bool IsGettingUp => false;
    public bool IsGettingIntoVehicle => Tasks.CurrentTask is { IsActive: true, Kind: "EnterVehicle" };
    public bool IsInCombat => CombatTarget != null && CombatTarget.IsValid() && CombatTarget.IsAlive;
    public Ped CombatTarget { get; set; }
    public bool IsOnFoot => CurrentVehicle == null;
    public bool IsWalking => IsOnFoot && Speed > 0.1f && Speed <= 2.5f;
    public bool IsRunning => IsOnFoot && Speed > 2.5f && Speed <= 5f;
    public bool IsSprinting => IsOnFoot && Speed > 5f;
    public bool IsStill => Speed <= 0.1f;
    public int Armor { get; set; }
    public bool CanAttackFriendlies { get; set; }
    public bool BlockPermanentEvents { get; set; }
    public bool KeepTasks { get; set; }
    /// <summary>
    /// This is always false here because the stub plays no audio, while RagePluginHook asks the
    /// game whether the ped is speaking.
    /// </summary>
    public bool IsAnySpeechPlaying => false;
    public bool IsPainAudioEnabled { get; set; } = true;
    public bool CanPlayAmbientAnimations { get; set; } = true;
    public bool CanPlayGestureAnimations { get; set; } = true;
    public RelationshipGroup RelationshipGroup { get; set; }
    public AnimationSet MovementAnimationSet { get; set; }
    public Entity CollisionIgnoredEntity { get; set; }

    public Vehicle CurrentVehicle { get; internal set; }
    public Vehicle LastVehicle { get; internal set; }
    public int SeatIndex { get; internal set; } = -2;

    public bool IsInAnyVehicle(bool atGetIn) =>
        CurrentVehicle != null || (atGetIn && IsGettingIntoVehicle);

    public bool IsInVehicle(Vehicle vehicle, bool atGetIn) => vehicle != null && CurrentVehicle == vehicle;

    public bool IsInAnyPoliceVehicle => CurrentVehicle is { IsPoliceVehicle: true };

    /// <summary>Puts the ped in a seat (-1 = driver); a ped already there is pushed out beside the vehicle.</summary>
    public void WarpIntoVehicle(Vehicle vehicle, int seatIndex)
    {
        if (vehicle == null || !vehicle.IsValid()) return;
        vehicle.GetPedOnSeat(seatIndex)?.LeaveVehicleNow(false);
        LeaveVehicleNow(false);
        vehicle.SetSeat(seatIndex, this);
        float side = seatIndex % 2 == 0 ? 1f : -1f;
        AttachTo(vehicle, 0, new Vector3(side * vehicle.Model.Dimensions.X / 4f, seatIndex > 0 ? -0.7f : 0.3f, 0f), default);
        CurrentVehicle = vehicle;
        LastVehicle = vehicle;
        SeatIndex = seatIndex;
    }

    /// <summary>Takes the ped out of its vehicle and places it beside the seat it used.</summary>
    internal void LeaveVehicleNow(bool keepPosition)
    {
        Vehicle vehicle = CurrentVehicle;
        if (vehicle == null) return;
        vehicle.SetSeat(SeatIndex, null);
        Detach();
        float side = SeatIndex % 2 == 0 ? 1f : -1f;
        if (!keepPosition)
            Position = vehicle.GetOffsetPosition(new Vector3(side * (vehicle.Model.Dimensions.X / 2f + 0.6f), SeatIndex > 0 ? -0.8f : 0.3f, 0f));
        Heading = vehicle.Heading;
        CurrentVehicle = null;
        SeatIndex = -2;
    }

    public void Kill()
    {
        Health = 0;
        Tasks.ClearImmediately();
    }

    public void Resurrect()
    {
        Health = MaxHealth;
        IsRagdoll = false;
    }

    /// <summary>The weapon of the damage that killed the ped (GET_PED_CAUSE_OF_DEATH).</summary>
    internal uint CauseOfDeath { get; private set; }

    /// <summary>Stand-in hook (not in real Rage): the ped takes damage from an attacker and dies at 0 health.</summary>
    public void StandInDamage(Entity attacker, uint weaponHash, int amount)
    {
        if (!IsValid() || IsDead) return;
        int damage = Math.Max(0, amount);
        if (!IsInvincible)
        {
            int absorbed = Math.Min(Armor, damage);
            Armor -= absorbed;
            Health -= damage - absorbed;
        }
        if (IsDead)
        {
            CauseOfDeath = weaponHash;
            Tasks.ClearImmediately();
        }
        StandInDamaged?.Invoke(this, attacker, weaponHash, damage);
    }

    internal void Face(Vector3 position)
    {
        Vector3 d = position - Position;
        if (Math.Abs(d.X) > 0.0001f || Math.Abs(d.Y) > 0.0001f)
            Heading = d.ToHeading();
    }

    internal void Face(ISpatial spatial) => Face(spatial.Position);

    /// <summary>Bone positions from a standing human body: the head on top, hands at the sides, feet on the ground.</summary>
    public Vector3 GetBonePosition(PedBoneId bone)
    {
        // The bone position is estimated from the bone's enum name and the model height rather
        // than read from the skeleton as in RagePluginHook, so for example a head bone sits 0.45
        // times the height above the centre.
        string name = bone.ToString();
        float h = Model.Dimensions.Z;
        float side = name.Contains("Left") || name.StartsWith("L") ? -0.25f : name.Contains("Right") || name.StartsWith("R") ? 0.25f : 0f;
        float up = name.Contains("Head") || name.Contains("Neck") ? h * 0.45f
            : name.Contains("Foot") || name.Contains("Toe") || name.Contains("Calf") ? -h * 0.45f
            : name.Contains("Thigh") || name.Contains("Pelvis") ? -h * 0.05f
            : name.Contains("Hand") || name.Contains("Finger") || name.Contains("Forearm") || name.Contains("Ph_") ? 0f
            : h * 0.2f;
        return GetOffsetPosition(new Vector3(side, 0f, up));
    }

    public override Vector3 GetBonePosition(int boneIndex) => GetBonePosition((PedBoneId)boneIndex);

    public int GetBoneIndex(PedBoneId bone) => (int)bone;

    /// <summary>
    /// This uses a fixed 50 m radius over all registered peds, nearest first, while RagePluginHook
    /// asks the game for the peds near this one.
    /// </summary>
    public Ped[] GetNearbyPeds(int maxAmount) =>
        World.GetAllPeds().Where(p => p != this && p.DistanceTo(this) <= 50f).OrderBy(p => p.DistanceTo(this)).Take(maxAmount).ToArray();

    public Vehicle[] GetNearbyVehicles(int maxAmount) =>
        World.GetAllVehicles().Where(v => v.DistanceTo(this) <= 50f).OrderBy(v => v.DistanceTo(this)).Take(maxAmount).ToArray();

    public void SetVariation(int componentIndex, int drawableIndex, int drawableTextureIndex) =>
        _variation[componentIndex] = (drawableIndex, drawableTextureIndex);

    public void GetVariation(int componentIndex, out int drawableIndex, out int drawableTextureIndex)
    {
        _variation.TryGetValue(componentIndex, out (int drawable, int texture) v);
        drawableIndex = v.drawable;
        drawableTextureIndex = v.texture;
    }

    /// <summary>
    /// This is always 3 for any component and drawable, while RagePluginHook reads the count for
    /// the model from the game.
    /// </summary>
    public int GetTextureVariationCount(int componentIndex, int drawableIndex) => 3;

    /// <summary>
    /// This prints the speech name instead of playing the speech audio as RagePluginHook does.
    /// </summary>
    public void PlayAmbientSpeech(string speechName, bool useForcedModifier = false) =>
        Console.WriteLine($"[speech] {Model.Name} #{Handle}: {speechName}");

    public override void Delete()
    {
        LeaveVehicleNow(true);
        _tasks?.ClearImmediately();
        base.Delete();
    }

    protected override void Update() => _tasks?.Update();
}
