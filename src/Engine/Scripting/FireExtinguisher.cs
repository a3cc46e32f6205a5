/*
 * Each call to Process, while the player is alive and shooting with the weapon whose asset hash
 * matches the one checked, traces a ray 6 units along the gameplay camera's view and may put out
 * fire where it hits. The view direction comes from GetGameplayCamDirFromRot. One random roll per
 * call gates both the hit entity's fire flag and the stopping of nearby fires.
 */
using System;

using Rage;

using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;

namespace PolicingRedefined.Engine.Scripting;

internal class FireExtinguisher : BaseScript
{
    internal override void Process()
    {
        if (Helper.IsMainPlayerDead || Helper.MainPlayer.Inventory.EquippedWeapon is not { Asset.Hash: 101631238 } ||
            !Helper.MainPlayer.IsShooting) return;

        Vector3 camPos = NativeFunctions.GetGameplayCamCoord();
        Vector3 camDir = GetGameplayCamDirFromRot();

        // The player is passed as the entity to ignore, so the ray is not stopped by the shooter.
        HitResult hit = World.TraceLine(camPos, camPos + camDir * 6.0f, TraceFlags.IntersectEverything,
            [Helper.MainPlayer]);

        if (!hit.Hit) return;

        Boolean roll = Helper.GetRandomChance(2);
        if (hit.HitEntity.Exists() && roll) hit.HitEntity.IsOnFire = false;

        // Fires are counted within 1.5 units of the hit but stopped only within 1.0.
        if (NativeFunctions.GetNumberOfFiresInRange(hit.HitPosition, 1.5f) > 0 && roll)
            NativeFunctions.StopFireInRange(hit.HitPosition, 1.0f);
    }

    private static Vector3 GetGameplayCamDirFromRot()
    {
        Vector3 camRot = NativeFunctions.GetGameplayCamRot(2);
        // Pitch (X) and yaw (Z) give x = -sin(yaw)·|cos(pitch)|, y = cos(yaw)·|cos(pitch)|, z =
        // sin(pitch). For example, pitch 0 and yaw 90 give (-1, 0, 0).
        Double xRad = MathHelper.ConvertDegreesToRadians(camRot.X);
        Double zRad = MathHelper.ConvertDegreesToRadians(camRot.Z);
        Double cosX = Math.Abs(Math.Cos(xRad));

        return new Vector3((Single)(-Math.Sin(zRad) * cosX), (Single)(Math.Cos(zRad) * cosX),
            (Single)Math.Sin(xRad));
    }
}
