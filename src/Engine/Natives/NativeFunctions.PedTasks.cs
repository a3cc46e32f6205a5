/*
 * Extension methods on Ped and Entity that forward their arguments, in signature order, to game
 * natives called by hash through NativeFunction.Natives. None of them hold state or check input,
 * and none return anything, so the values passed are whatever the caller supplies. The two shorter
 * TaskScriptedAnimation overloads fill the missing layers with AnimationData.Empty and delegate to
 * the three-layer overload. That overload is the only one that does more than one call.
 */
using PolicingRedefined.Engine.Natives.Enums;
using Rage;
using Rage.Native;

namespace PolicingRedefined.Engine.Natives
{
    internal static partial class NativeFunctions
    {
        #region -- Natives --

        /// <summary>
        /// action and time go to the native unchanged, with no range check here.
        /// </summary>
        internal static void TaskVehicleTempAction(this Ped ped, Vehicle vehicle, int action, int time) 
            => NativeFunction.Natives.xC429DCEEB339E129(ped, vehicle, action, time);

        internal static void TaskOpenVehicleDoor(this Ped ped, Vehicle veh, int timeBeforeWarpToVehicle, int seat, float speed) 
            => NativeFunction.Natives.x965791A9A488A062(ped, veh, timeBeforeWarpToVehicle, seat, speed);

        /// <summary>
        /// The mid and high layers become AnimationData.Empty, and both blend deltas default to
        /// 0.125f unless given.
        /// </summary>
        internal static void TaskScriptedAnimation(this Ped ped, AnimationData priorityLowData, float blendInDelta = 0.125f, float blendOutDelta = 0.125f) 
            => TaskScriptedAnimation(ped, priorityLowData, AnimationData.Empty, AnimationData.Empty, blendInDelta, blendOutDelta);
        
        /// <summary>
        /// Only the high layer is filled with AnimationData.Empty here, so callers can supply two
        /// layers.
        /// </summary>
        internal static void TaskScriptedAnimation(this Ped ped, AnimationData priorityLowData, AnimationData priorityMidData, float blendInDelta = 0.125f, float blendOutDelta = 0.125f) 
            => TaskScriptedAnimation(ped, priorityLowData, priorityMidData, AnimationData.Empty, blendInDelta, blendOutDelta);
        
        internal static void TaskScriptedAnimation(this Ped ped, AnimationData priorityLowData, AnimationData priorityMidData, AnimationData priorityHighData, float blendInDelta = 0.125f, float blendOutDelta = 0.125f) 
        {
            // Each layer is passed by ref, in low, mid, high order, followed by the two blend
            // deltas.
            NativeFunction.Natives.x126EF75F1E17ABE5(ped, ref priorityLowData, ref priorityMidData, ref priorityHighData, blendInDelta, blendOutDelta);
            // Set after the native call, so every TaskScriptedAnimation overload ends with
            // KeepTasks true on the ped.
            ped.KeepTasks = true;
        }
        
        /// <summary>
        /// If no duration is given, 1500 is passed.
        /// </summary>
        internal static void TaskTurnToFaceCoord(this Ped ped, Vector3 position, int duration = 1500) 
            => NativeFunction.Natives.x1DDA930A0AC38571(ped, position, duration);

        /// <summary>
        /// Both enums are cast to int, because the native call receives plain integer values.
        /// </summary>
        internal static void TaskLookAtCoord(this Ped ped, Vector3 vec, int duration, EScriptLookFlag lookFlags, EScriptLookPriority lookPriority) 
            => NativeFunction.Natives.x6FA46612594F7973(ped, vec, duration, (int)lookFlags, (int)lookPriority);

        internal static void SetAnimPhase(this Entity entity, float phase, int priority, bool secondary) 
            => NativeFunction.Natives.xDDF3CB5A0A4C0B49(entity, phase, priority, secondary);

        internal static void TaskStartScenarioAtPosition(this Ped ped, string scenarioName, Vector3 position, float heading, int duration, bool playEnterAnim, bool teleport)
            => NativeFunction.Natives.xFA4EFC79F69D4F07(ped, scenarioName, position, heading, duration, playEnterAnim, teleport);

        internal static void TaskVehicleMissionCoorsTarget(this Ped ped, Vehicle vehicle, Vector3 targetPosition, int mission, float cruiseSpeed, int drivingStyle, float reachedAtDistance, float distanceForStraightCourse, bool allowAgainstTraffic) 
            => NativeFunction.Natives.xF0AF20AA7731F8C3(ped, vehicle, targetPosition, mission, cruiseSpeed, drivingStyle, reachedAtDistance, distanceForStraightCourse, allowAgainstTraffic);

        internal static void SetDriveTaskCruiseSpeed(this Ped ped, float cruiseSpeed) 
            => NativeFunction.Natives.x5C9B84BD7D31D908(ped, cruiseSpeed);
        
        internal static void TaskVehiclePark(this Ped ped, Vehicle vehicle, Vector3 position, float heading, int mode, float radius, bool keepEngineOn) 
            => NativeFunction.Natives.x0F3E34E968EA374E(ped, vehicle, position, heading, mode, radius, keepEngineOn);

        /// <summary>
        /// The defaults send 0 for combatFlags and 16 for threatResponseFlags; any other values
        /// pass through unchanged.
        /// </summary>
        internal static void TaskCombatPed(this Ped ped, Ped targetPed, int combatFlags = 0, int threatResponseFlags = 16) 
            => NativeFunction.Natives.xF166E48407BAC484(ped, targetPed, combatFlags, threatResponseFlags);

        /// <summary>
        /// combatFlags defaults to 0, and radius is forwarded without a sign or range check.
        /// </summary>
        internal static void TaskCombatHatedTargetsInArea(this Ped ped, Vector3 position, float radius, int combatFlags = 0)
            => NativeFunction.Natives.x4CF5F55DAC3280A0(ped, position, radius, combatFlags);
        #endregion
    }
}
