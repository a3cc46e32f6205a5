using Rage;
using Rage.Native;

namespace PolicingRedefined.Engine.Natives
{
    internal static partial class NativeFunctions
    {
        /// <summary>
        /// Resets the specified ped's movement clipset over blendDuration.
        /// </summary>
        /// <param name="ped">
        /// The ped.
        /// </param>
        /// <param name="blendDuration">
        /// The duration of the clipset blending time.
        /// </param>
        internal static void ResetPedMovementClipset(this Ped ped, float blendDuration = 0f) =>
            NativeFunction.Natives.xAA74EC0CB0AAEA2C(ped, blendDuration);

        /// <summary>
        /// Returns whether or not the ped is using a scenario with the specified name (e.g. "WORLD_HUMAN_GUARD_STAND")
        /// </summary>
        /// <param name="ped">
        /// The ped to check.
        /// </param>
        /// <param name="scenarioName">
        /// The name of the scenario to check.
        /// </param>
        /// <returns>
        /// True if the ped is using that scenario.
        /// </returns>
        internal static bool IsPedUsingScenario(this Ped ped, string scenarioName) =>
            NativeFunction.Natives.x1BF094736DD62C2E<bool>(ped, scenarioName);

        /// <summary>
        /// Blocks all speech from the specified ped.
        /// </summary>
        /// <param name="ped">
        /// The ped to block speech from.
        /// </param>
        /// <param name="shouldBlock">
        /// Whether to block the ped's speech.
        /// </param>
        /// <param name="suppressOutgoingNetworkSpeech">
        /// Whether to suppress the ped's outgoing network speech.
        /// </param>
        internal static void BlockAllSpeechFromPed(this Ped ped, bool shouldBlock, bool suppressOutgoingNetworkSpeech) =>
            NativeFunction.Natives.xF8AD2EED7C47E8FE(ped, shouldBlock, suppressOutgoingNetworkSpeech);

        /// <summary>
        /// Sets the flee attributes of the specified ped.
        /// </summary>
        /// <param name="ped">
        /// The ped to set flee attributes.
        /// </param>
        /// <param name="fleeAttribute">
        /// The flee attribute to set.
        /// </param>
        /// <param name="toggle">
        /// Whether to enable the flag.
        /// </param>
        internal static void SetPedFleeAttributes(this Ped ped, int fleeAttribute, bool toggle) =>
            NativeFunction.Natives.x70A2D1137C8ED7C9(ped, fleeAttribute, toggle);

        /// <summary>
        /// Sets the configuration flag of the specified ped.
        /// </summary>
        /// <param name="ped">
        /// The ped to set the config flag.
        /// </param>
        /// <param name="flagId">
        /// The flag Id to set.
        /// </param>
        /// <param name="toggle">
        /// The value of the flag to set.
        /// </param>
        internal static void SetPedConfigFlag(this Ped ped, int flagId, bool toggle) =>
            NativeFunction.Natives.x1913FE4CBF41C463(ped, flagId, toggle);

        /// <summary>
        /// Sets the driver ability of the specified ped.
        /// </summary>
        /// <param name="ped">
        /// The ped to set driver ability.
        /// </param>
        /// <param name="ability">
        /// The driver ability, a float between 0-1.
        /// <para>0 = poor driving ability.</para>
        /// <para>0.5 = normal driving ability (70-80 mph).</para>
        /// <para>0.6 = decent driving ability (80-90 mph).</para>
        /// <para>0.75 = pro driving ability (90-150 mph).</para>
        /// <para>1 = god driving ability (180+ mph and can nearly handle aircraft flawlessly).</para>
        /// </param>
        internal static void SetDriverAbility(this Ped ped, float ability) =>
            NativeFunction.Natives.xB195FFA8042FC5C3(ped, ability);

        /// <summary>
        /// Sets the combat range of the specified ped.
        /// </summary>
        /// <param name="ped">
        /// The ped to set combat range.
        /// </param>
        /// <param name="combatRange">
        /// The combat range, an integer between 0-3.
        /// <para>0 = close range.</para>
        /// <para>1 = middle range.</para>
        /// <para>2 = far range.</para>
        /// <para>3 = very far range.</para>
        /// </param>
        internal static void SetCombatRange(this Ped ped, int combatRange) =>
            NativeFunction.Natives.x3C606747B23E497B(ped, combatRange);

        /// <summary>
        /// Sets the combat ability of the specified ped.
        /// </summary>
        /// <param name="ped">
        /// The ped to set combat ability.
        /// </param>
        /// <param name="ability">
        /// The combat ability, value between 0-2.
        /// <para>Poor = 0.</para>
        /// <para>Average = 1.</para>
        /// <para>Professional = 2.</para>
        /// </param>
        internal static void SetCombatAbility(this Ped ped, int ability) =>
            NativeFunction.Natives.xC7622C0D36B2FDA8(ped, ability);
            
        /// <summary>
        /// Sets the combat movement of the specified ped.
        /// </summary>
        /// <param name="ped">
        /// The ped to set combat movement.
        /// </param>
        /// <param name="movement">
        /// The combat movement, a value between 0-3.
        /// <para>0 = Stationary.</para>
        /// <para>1 = just do defensive things like defensive circles.</para>
        /// <para>2 = attack.</para>
        /// <para>3 = attack full strength.</para>
        /// </param>
        internal static void SetCombatMovement(this Ped ped, int movement) =>
            NativeFunction.Natives.SET_PED_COMBAT_MOVEMENT(ped, movement);
            
        /// <summary>
        /// Gets the combat float of the specified ped.
        /// </summary>
        /// <param name="ped">
        /// The ped to get the float from.
        /// </param>
        /// <param name="type">
        /// The float type.
        /// </param>
        /// <returns>
        /// The value of the combat float.
        /// </returns>
        internal static float GetCombatFloat(this Ped ped, int type) =>
            NativeFunction.Natives.x52DFF8A10508090A<float>(ped, type);

        /// <summary>
        /// Sets the combat float of the specified ped.
        /// </summary>
        /// <param name="ped">
        /// The ped to set float.
        /// </param>
        /// <param name="type">
        /// The float type.
        /// </param>
        /// <param name="value">
        /// The value of the float, commonly a float between 0-1.
        /// </param>
        internal static void SetCombatFloat(this Ped ped, int type, float value) =>
            NativeFunction.Natives.xFF41B4B141ED981C(ped, type, value);

        /// <summary>
        /// Sets the target loss response of the specified ped.
        /// </summary>
        /// <param name="ped">
        /// The ped to set the ped combat attribute.
        /// </param>
        /// <param name="responseType">
        /// Response type.
        /// </param>
        internal static void SetTargetLossResponse(this Ped ped, int responseType) =>
            NativeFunction.Natives.x0703B9079823DA4A(ped, responseType);

        /// <summary>
        /// Sets whether the specified ped can die in water.
        /// </summary>
        /// <param name="ped">
        /// The ped.
        /// </param>
        /// <param name="toggle">
        /// True if the ped can drown in water.
        /// </param>
        internal static void SetPedDiesInWater(this Ped ped, bool toggle) =>
            NativeFunction.Natives.x56CEF0AC79073BDE(ped, toggle);

        /// <summary>
        /// Sets whether the specified ped can die in a sinking vehicle.
        /// </summary>
        /// <param name="ped">
        /// The ped.
        /// </param>
        /// <param name="toggle">
        /// True if the ped can die in a sinking vehicle.
        /// </param>
        internal static void SetPedDiesInSinkingVehicle(this Ped ped, bool toggle) =>
            NativeFunction.Natives.xD718A22995E2B4BC(ped, toggle);

        /// <summary>
        /// Sets the max time the ped can survive in water.
        /// </summary>
        /// <param name="ped">
        /// The ped.
        /// </param>
        /// <param name="value">
        /// The float for the max time ped can survive in water in ms.
        /// </param>
        internal static void SetPedMaxTimeInWater(this Ped ped, float value) =>
            NativeFunction.Natives.x43C851690662113D(ped, value);

        /// <summary>
        /// Clears a prop from a ped's prop slot.
        /// </summary>
        /// <param name="ped">
        /// The ped to clear the prop from.
        /// </param>
        /// <param name="propId">
        /// The ID of the prop slot to clear.
        /// </param>
        internal static void ClearPedProp(this Ped ped, PedClothingProp propId) =>
            NativeFunction.Natives.x0943E5B8E078E76E(ped, (int)propId);

        /// <summary>
        /// Sets the prop and texture indices in a ped's prop slot.
        /// </summary>
        /// <param name="ped">
        /// The ped to set the prop index.
        /// </param>
        /// <param name="propId">
        /// The ID of the prop slot to set.
        /// </param>
        /// <param name="propIndex">
        /// The index of the prop to set in the slot.
        /// </param>
        /// <param name="propTextureIndex">
        /// Optional: The index of the texture for the prop.
        /// </param>
        internal static void SetPedPropIndex(this Ped ped, PedClothingProp propId, int propIndex, int propTextureIndex = 0) =>
            NativeFunction.Natives.x93376B65A266EB5F(ped, (int)propId, propIndex, propTextureIndex);
    }
}
