/*
 * Extension methods on Ped, each passing its arguments in declared order straight to one game
 * native, called by hash through Rage's dynamic NativeFunction.Natives dispatcher and returning
 * nothing. The methods share no state and need no call order among themselves. Any checking or
 * effect comes from the native, not from this code, which only supplies defaults such as radii,
 * timeouts and a firing pattern.
 */
using Rage;
using Rage.Native;

namespace PolicingRedefined.Engine.Natives
{
    internal static partial class NativeFunctions
    {
        #region PED
        //TASK
        internal static void TaskGoToEntityWhileAimingAtEntity(this Ped ped, Entity entityToWalkTo, Entity entityToAimAt, float speed, bool shootAtEntity, float targetRadius = 0.5f, float slowDistance = 4f, bool useNavMesh = true, bool instantBlendToAim = false, int firingPattern = unchecked((int)0xC6EE6B4C))
        {
            // The dynamic call binds by position, so argument order must match the native's
            // parameter order exactly. The firingPattern default uses unchecked because its hex
            // literal exceeds int.MaxValue and must wrap to a negative int.
            NativeFunction.Natives.x97465886D35210E9(ped, entityToWalkTo, entityToAimAt, speed, shootAtEntity, targetRadius, slowDistance, useNavMesh, instantBlendToAim, firingPattern);    //0x97465886
        }

        internal static void TaskGoToPositionWhileAimingAtEntity(this Ped ped, Vector3 position, Entity entityToAimAt, float speed, bool shootAtEntity, float targetRadius = 0.5f, float slowDistance = 4f, bool useNavMesh = true, bool instantBlendToAim = false, int firingPattern = unchecked((int)0xC6EE6B4C))
        {
            // Same argument layout as the entity variant above, except that the destination is a
            // Vector3 handed directly to the native in place of an entity.
            NativeFunction.Natives.xB2A16444EAD9AE47(ped, position, entityToAimAt, speed, shootAtEntity, targetRadius, slowDistance, useNavMesh, instantBlendToAim, firingPattern);    //0xB2A16444
        }

        internal static void TaskSeekCoverFromPed(this Ped ped, Ped target, int timeout, bool canPeekAndAim = false)
        {
            NativeFunction.Natives.x84D32B3BEC531324(ped, target, timeout, canPeekAndAim); //0x84D32B3B
        }

        internal static void TaskGoToEntity(this Ped ped, Entity target, int timeBeforeWarp = 20000, float radius = 0.5f, float moveBlendRatio = 2, float slowDownDist = 2, int flags = 0)
        {
            // Defaults are forwarded as written: timeBeforeWarp 20000, radius 0.5, moveBlendRatio
            // 2, slowDownDist 2 and flags 0.
            NativeFunction.Natives.x6A071245EB0D1882(ped, target, timeBeforeWarp, radius, moveBlendRatio, slowDownDist, flags);
        }

        /// <summary>
        /// Each path setter below forwards a single value and stores nothing here, so this class
        /// offers no way to read a setting back.
        /// </summary>
        internal static void SetPedPathCanUseClimbovers(this Ped ped, bool toggle)
        {
            NativeFunction.Natives.x8E06A6FE76C9EFF4(ped, toggle); //0x8E06A6FE
        }

        internal static void SetPedPathCanUseLadders(this Ped ped, bool toggle)
        {
            NativeFunction.Natives.x77A5B103C87F476E(ped, toggle);  //0x77a5b103
        }

        internal static void SetPedPathClimbCostModifier(this Ped ped, float modifier)
        {
            NativeFunction.Natives.x88E32DB8C1A4AA4B(ped, modifier); //0x88E32DB8
        }
        
        internal static void SetPedPathCanDropFromHeight(this Ped ped, bool toggle)
        {
            NativeFunction.Natives.xE361C5C71C431A4F(ped, toggle);  //0xe361c5c7
        }

        internal static void SetPedPathMayEnterWater(this Ped ped, bool toggle)
        {
            NativeFunction.Natives.xF35425A4204367EC(ped, toggle);  //0xf35425a4
        }

        internal static void SetPedPathPreferToAvoidWater(this Ped ped, bool toggle)
        {
            NativeFunction.Natives.x38FE1EC73743793C(ped, toggle);  //0x38fe1ec7
        }

        internal static void SetPedPathAvoidFire(this Ped ped, bool toggle)
        {
            NativeFunction.Natives.x4455517B28441E60(ped, toggle);  //0x4455517b
        }

        internal static void TaskStartScenarioInPlace(this Ped ped, string scenarioName, int dur = 0, bool playEnterAnim = true)
        {
            // scenarioName is not checked here, so an empty or unknown name reaches the native
            // unchanged; dur defaults to 0.
            NativeFunction.Natives.x142A02425FF02BD9(ped, scenarioName, dur, playEnterAnim);    //0x142A0242
        }

        internal static void TaskVehicleShootAtCoord(this Ped ped, Vector3 position, float fireTolerance = 20f)
        {
            // fireTolerance defaults to 20 and, like position, is sent without any range check.
            NativeFunction.Natives.x5190796ED39C9B6D(ped, position, fireTolerance); //0x5190796E
        }
        #endregion
    }
}
