namespace PolicingRedefined.Engine.Natives
{
    using System;
    using Rage;
    using Rage.Native;

    /// <summary>
    /// Provides native wrappers for controlling ped inverse kinematics.
    /// </summary>
    internal static class InverseKinematics
    {
        /// <summary>
        /// Enables arm inverse kinematics for the specified ped.
        /// </summary>
        /// <param name="ped">The ped to enable arm inverse kinematics for.</param>
        /// <param name="toggle">A flag indicating whether or not arm inverse kinematics should be enabled for the ped.</param>
        internal static void SetPedCanArmIK(this Ped ped, bool toggle)
        {
            NativeFunction.Natives.x6C3B4D6D13B4C841(ped, toggle);
        }

        /// <summary>
        /// Enables head inverse kinematics for the specified ped.
        /// </summary>
        /// <param name="ped">The ped to enable head inverse kinematics for.</param>
        /// <param name="toggle">A flag indicating whether or not head inverse kinematics should be enabled for the ped.</param>
        internal static void SetPedCanHeadIK(this Ped ped, bool toggle)
        {
            NativeFunction.Natives.xC11C18092C5530DC(ped, toggle);
        }

        /// <summary>
        /// Enables leg inverse kinematics for the specified ped.
        /// </summary>
        /// <param name="ped">The ped to enable leg inverse kinematics for.</param>
        /// <param name="toggle">A flag indicating whether or not leg inverse kinematics should be enabled for the ped.</param>
        internal static void SetPedCanLegIK(this Ped ped, bool toggle)
        {
            NativeFunction.Natives.x73518ECE2485412B(ped, toggle);
        }

        /// <summary>
        /// Enables torso inverse kinematics for the specified ped.
        /// </summary>
        /// <param name="ped">The ped to enable torso inverse kinematics for.</param>
        /// <param name="toggle">A flag indicating whether or not torso inverse kinematics should be enabled for the ped.</param>
        internal static void SetPedCanTorsoIK(this Ped ped, bool toggle)
        {
            NativeFunction.Natives.xF2B7106D37947CE0(ped, toggle);
        }

        /// <summary>
        /// Enables torso reaction inverse kinematics for the specified ped.
        /// </summary>
        /// <param name="ped">The ped to enable torso reaction inverse kinematics for.</param>
        /// <param name="toggle">A flag indicating whether or not torso reaction inverse kinematics should be enabled for the ped.</param>
        internal static void SetPedCanTorsoReactIK(this Ped ped, bool toggle)
        {
            NativeFunction.Natives.xF5846EDB26A98A24(ped, toggle);
        }

        /// <summary>
        /// Enables torso vehicle inverse kinematics for the specified ped.
        /// </summary>
        /// <param name="ped">The ped to enable torso vehicle inverse kinematics for.</param>
        /// <param name="toggle">A flag indicating whether or not torso vehicle inverse kinematics should be enabled for the ped.</param>
        internal static void SetPedCanTorsoVehicleIK(this Ped ped, bool toggle)
        {
            NativeFunction.Natives.x6647C5F6F5792496(ped, toggle);
        }

        /// <summary>
        /// Sets the leg inverse kinematics mode for the specified ped.
        /// </summary>
        /// <param name="ped">The ped to set the leg inverse kinematics mode for.</param>
        /// <param name="mode">The leg inverse kinematics mode to set.</param>
        internal static void SetPedLegIKMode(this Ped ped, int mode)
        {
            NativeFunction.Natives.xC396F5B86FF9FEBD(ped, mode);
        }

        /// <summary>
        /// Enables the specified bone to perform the specified inverse kinematics operation, targeting the specified entity and bone.
        /// </summary>
        /// <param name="ped">The ped to perform the inverse kinematics.</param>
        /// <param name="partToIk">The bone to use for inverse kinematics.</param>
        /// <param name="entityToTarget">The entity to target.</param>
        /// <param name="targetBone">The bone ID on the target entity to target.</param>
        /// <param name="offset">The offset to apply to the target destination.</param>
        /// <param name="flags">The flags to use for the inverse kinematics.</param>
        /// <param name="blendInMs">The amount of time in milliseconds to blend in the inverse kinematics.</param>
        /// <param name="blendOutMs">The amount of time in milliseconds to blend out the inverse kinematics.</param>
        internal static void SetPedIK(Ped ped, EInverseKinematicsBone partToIk, Entity entityToTarget, int targetBone, Vector3 offset, EInverseKinematicsFlags flags, int blendInMs = -1, int blendOutMs = -1)
        {
            NativeFunction.Natives.xC32779C16FCEECD9(ped, (int)partToIk, entityToTarget, targetBone, offset, (int)flags, blendInMs, blendOutMs);
        }

        /// <summary>
        /// Enables the specified bone to perform the specified inverse kinematics operation while targeting the specified entity and bone at the time the function is ran.
        /// </summary>
        /// <param name="ped">The ped to perform the inverse kinematics.</param>
        /// <param name="partToIk">The bone to use for inverse kinematics.</param>
        /// <param name="entityToTarget">The entity to target.</param>
        /// <param name="targetBone">The bone ID on the target entity to target.</param>
        /// <param name="offset">The offset to apply to the target destination.</param>
        /// <param name="flags">The flags to use for the inverse kinematics.</param>
        /// <param name="timeToIkInMS">The amount of time in milliseconds to perform inverse kinematics for before stopping.</param>
        /// <param name="blendInMS">The amount of time in milliseconds to blend in the inverse kinematics.</param>
        /// <param name="blendOutMS">The amount of time in milliseconds to blend out the inverse kinematics.</param>
        internal static GameFiber SetPedIKFor(Ped ped, EInverseKinematicsBone partToIk, Entity entityToTarget, int targetBone, Vector3 offset, EInverseKinematicsFlags flags, int timeToIkInMS, int blendInMS = -1, int blendOutMS = -1)
        {
            return GameFiber.ExecuteNewFor(() => NativeFunction.Natives.xC32779C16FCEECD9(ped, (int)partToIk, entityToTarget, targetBone, offset, (int)flags, blendInMS, blendOutMS), timeToIkInMS);
        }

        /// <summary>
        /// Enables the specified bone to perform the specified inverse kinematics operation while targeting and following the specified entity and bone while a condition is true.
        /// </summary>
        /// <param name="ped">The ped to perform the inverse kinematics.</param>
        /// <param name="partToIk">The bone to use for inverse kinematics.</param>
        /// <param name="entityToTarget">The entity to target.</param>
        /// <param name="targetBone">The bone ID on the target entity to target.</param>
        /// <param name="offset">The offset to apply to the target destination.</param>
        /// <param name="flags">The flags to use for inverse kinematics.</param>
        /// <param name="condition">A function to execute to determine whether or not the inverse kinematics should continue.</param>
        /// <param name="blendInMS">The amount of time in milliseconds to use to blend in the inverse kinematics.</param>
        /// <param name="blendOutMS">The amount of time in milliseconds to use to blend out the inverse kinematics.</param>
        internal static GameFiber SetPedIKWhile(Ped ped, EInverseKinematicsBone partToIk, Entity entityToTarget, int targetBone, Vector3 offset, EInverseKinematicsFlags flags, Func<bool> condition, int blendInMS = -1, int blendOutMS = -1)
        {
            return GameFiber.ExecuteNewWhile(() => NativeFunction.Natives.xC32779C16FCEECD9(ped, (int)partToIk, entityToTarget, targetBone, offset, (int)flags, blendInMS, blendOutMS), condition);
        }
    }
}
