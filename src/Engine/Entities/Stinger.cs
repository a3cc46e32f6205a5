using System.Collections.Generic;

using PolicingRedefined.Engine.Natives;

using Rage;

namespace PolicingRedefined.Engine.Entities;

/// <summary>
/// Raised when a wheel of a vehicle crosses a spike strip; the wheel id is the tyre index of SET_VEHICLE_TYRE_BURST.
/// </summary>
internal delegate void SpikestripHitDelegate(Vehicle vehicle, int wheelId);

/// <summary>
/// One deployed spike strip: a "p_ld_stinger_s" prop lying on the road. <see cref="SpikeStrips"/> creates, checks and deletes them.
/// </summary>
internal sealed class Stinger
{
    internal static readonly Model StingerModel = "p_ld_stinger_s";

    // Wheel bones and the tyre index each one has for the tyre natives.
    private static readonly (string Bone, int WheelId)[] Wheels =
    [
        ("wheel_lf", 0), ("wheel_rf", 1), ("wheel_lm1", 2), ("wheel_rm1", 3), ("wheel_lr", 4), ("wheel_rr", 5)
    ];

    // Size of the deployed prop: long along its forward (Y) axis, so it lies across the road in front of the ped that lays it.
    internal const float Length = 3.8f;
    private const float Width = 0.6f;
    private const float HitMargin = 0.15f;
    private const float HitHeight = 1f;

    private readonly HashSet<(Vehicle, int)> _hitWheels = new();

    internal readonly Prop Prop;

    /// <summary>
    /// Whether the player deployed it (and gets it back when picking it up).
    /// </summary>
    internal readonly bool IsPlayerStinger;

    internal event SpikestripHitDelegate OnSpikestripHit;

    internal Rage.Object Entity => Prop.PropObject;

    internal Vector3 Position => Entity.Position;

    internal Stinger(Vector3 position, float heading, bool isPlayerStinger)
    {
        Prop = new Prop(StingerModel, position, heading);
        IsPlayerStinger = isPlayerStinger;

        Entity.IsPersistent = true;
        NativeFunctions.SetObjectOnGroundOrObjectProperly(Entity);
        Entity.IsPositionFrozen = true;
    }

    internal bool Exists() => Prop.PropObject.Exists();

    internal void Delete() => Prop.Delete();

    /// <summary>
    /// Bursts every tyre of the vehicle whose wheel lies on the strip, raising <see cref="OnSpikestripHit"/> once per wheel.
    /// </summary>
    internal void CheckVehicle(Vehicle vehicle)
    {
        float halfLength = Length / 2f + HitMargin;
        float halfWidth = Width / 2f + HitMargin;

        foreach ((string bone, int wheelId) in Wheels)
        {
            if (!vehicle.Exists() || !vehicle.HasBone(bone) || _hitWheels.Contains((vehicle, wheelId))) continue;

            Vector3 local = Entity.GetPositionOffset(vehicle.GetBonePosition(bone));
            if (System.Math.Abs(local.X) > halfWidth || System.Math.Abs(local.Y) > halfLength || System.Math.Abs(local.Z) > HitHeight)
                continue;

            _hitWheels.Add((vehicle, wheelId));
            if (!NativeFunctions.IsVehicleTyreBurst(vehicle, wheelId))
                NativeFunctions.SetVehicleTyreBurst(vehicle, wheelId, false, 1000f);

            Logger.LogDebug($"{nameof(Stinger)}: {vehicle.Model.Name} hit a spike strip with wheel {wheelId}.");
            OnSpikestripHit?.Invoke(vehicle, wheelId);
        }
    }
}
