/*
 * Sends a backup ped on foot along the left side of a car while aiming at the driver seat bone.
 * ProcessCore checks the car and the ped's weapon, works out a point behind the car and a point
 * level with its front, then walks the ped to each in turn with timeouts, failing if the ped or
 * car is lost after the first leg.
 */
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;

internal sealed class ClearVehicle : BackupTask
{
    /// <summary>
    /// Sideways and rearward clearance, in world units, between the ped's path and the car's
    /// outline.
    /// </summary>
    const float Offset = 1.75f;
    const string LeftWheel = "wheel_lf", RightWheel = "wheel_rf", DriverSeat = "seat_dside_f";


    /// <summary>
    /// Vehicle to clear
    /// </summary>
    internal readonly Vehicle VehicleToClear;

    /// <summary>
    /// Weapon that the ped should use when checking vehicle
    /// </summary>
    internal readonly WeaponHash WeaponToAim;


    /// <param name="vehicleToClear"></param>
    /// <param name="weaponToAim"></param>
    internal ClearVehicle(Vehicle vehicleToClear, WeaponHash weaponToAim)
    {
        VehicleToClear = vehicleToClear;
        WeaponToAim = weaponToAim;

        TaskType = EBackupTask.ClearVehicle;
        TaskOwnership = EBackupTaskOwnership.Ped;
    }


    /// <inheritdoc/>
    private protected override void ProcessCore()
    {
        if (!VehicleToClear.Exists() || !VehicleToClear.IsCar)
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }
        if (!Ped.Inventory.Weapons.Contains(WeaponToAim))
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        // The weapon is switched only when needed; with no weapon equipped the null-conditional
        // gives a mismatch, so WeaponToAim is equipped.
        if (Ped.Inventory.EquippedWeapon?.Hash != WeaponToAim) Ped.Inventory.EquippedWeapon = WeaponToAim;

        // Get vehicle passenger side position
        Vector3 rightVector = VehicleToClear.RightVector * Offset;

        Vector3 startPos = VehicleToClear.LeftPosition - rightVector;
        // Behind the rear and 1.75 units further left, so the ped rounds the back corner before
        // walking up the side.
        Vector3 rearPos = VehicleToClear.RearPosition - VehicleToClear.ForwardVector * Offset - rightVector;
        Vector3 endPos;

        if (VehicleToClear.HasBone(LeftWheel) && VehicleToClear.HasBone(RightWheel))
        {
            Vector3 leftWheel = VehicleToClear.GetBonePosition(LeftWheel);
            // Adding the difference back to leftWheel yields the right wheel bone position itself,
            // and the path length is that wheel's distance from the car centre.
            Vector3 rightWheel = leftWheel + (VehicleToClear.GetBonePosition(RightWheel) - leftWheel);
            float wheelBase = (rightWheel - VehicleToClear.Position).Length();
            endPos = startPos + VehicleToClear.ForwardVector * wheelBase;
        }
        else // Estimation
        {
            // This adds a vector rather than a length along ForwardVector: with the front 2.4
            // units ahead of the centre, endPos lies 1.8 units ahead of startPos.
            Vector3 wheelBase = (VehicleToClear.FrontPosition - VehicleToClear.Position) * 0.75f;
            endPos = startPos + wheelBase;
        }

        // Go through vehicle while aiming
        Vector3 gunPos = VehicleToClear.GetBonePosition(DriverSeat);

        Ped.Tasks.GoToWhileAiming(rearPos, gunPos).WaitForCompletion(30000);
        if (!Ped.IsAvailable() || !VehicleToClear.Exists())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        Ped.Tasks.GoToWhileAiming(endPos, gunPos).WaitForCompletion(15000);
        if (Ped.IsAvailable()) Ped.Tasks.Clear();

        SetStatus(EBackupTaskStatus.Success);
    }
}
