using System.Collections.Generic;

using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Natives.Enums;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Settings;

using Rage;
using Rage.Native;

namespace PolicingRedefined.Engine.Hooking;

/// <summary>
/// Reads game state that the plug-in needs beyond the usual entity members. The real plug-in reads these from game memory;
/// here every answer comes from the public Rage API and natives.
/// </summary>
internal static class MemoryHooking
{
    // Common ambient scenarios, tested one by one with IS_PED_USING_SCENARIO (no native returns the scenario's name).
    private static readonly string[] KnownScenarios =
    [
        "WORLD_HUMAN_SMOKING", "WORLD_HUMAN_AA_SMOKE", "WORLD_HUMAN_AA_COFFEE", "WORLD_HUMAN_DRINKING",
        "WORLD_HUMAN_STAND_MOBILE", "WORLD_HUMAN_STAND_MOBILE_UPRIGHT", "WORLD_HUMAN_STAND_IMPATIENT",
        "WORLD_HUMAN_STAND_IMPATIENT_UPRIGHT", "WORLD_HUMAN_HANG_OUT_STREET", "WORLD_HUMAN_LEANING",
        "WORLD_HUMAN_TOURIST_MAP", "WORLD_HUMAN_TOURIST_MOBILE", "WORLD_HUMAN_MOBILE_FILM_SHOCKING",
        "WORLD_HUMAN_GUARD_STAND", "WORLD_HUMAN_CLIPBOARD", "WORLD_HUMAN_JOG_STANDING", "WORLD_HUMAN_BUM_STANDING",
        "WORLD_HUMAN_BUM_SLUMPED", "WORLD_HUMAN_DRUG_DEALER", "WORLD_HUMAN_PARTYING", "WORLD_HUMAN_CHEERING",
        "WORLD_HUMAN_WINDOW_SHOP_BROWSE", "WORLD_HUMAN_BINOCULARS", "WORLD_HUMAN_PAPARAZZI", "WORLD_HUMAN_MUSCLE_FLEX",
        "WORLD_HUMAN_YOGA", "WORLD_HUMAN_PICNIC", "WORLD_HUMAN_SUNBATHE", "WORLD_HUMAN_SUNBATHE_BACK",
        "WORLD_HUMAN_STAND_FISHING", "WORLD_HUMAN_GARDENER_PLANT", "WORLD_HUMAN_GARDENER_LEAF_BLOWER",
        "WORLD_HUMAN_HAMMERING", "WORLD_HUMAN_CONST_DRILL", "WORLD_HUMAN_JANITOR", "WORLD_HUMAN_MAID_CLEAN",
        "WORLD_HUMAN_CAR_PARK_ATTENDANT", "WORLD_HUMAN_SEAT_WALL", "WORLD_HUMAN_SEAT_STEPS", "WORLD_HUMAN_COP_IDLES",
        "PROP_HUMAN_SEAT_BENCH", "PROP_HUMAN_SEAT_CHAIR", "PROP_HUMAN_BUM_BIN", "PROP_HUMAN_ATM",
        "CODE_HUMAN_MEDIC_KNEEL", "CODE_HUMAN_MEDIC_TEND_TO_DEAD", "CODE_HUMAN_POLICE_INVESTIGATE"
    ];

    private static readonly Dictionary<uint, string> VehicleNames = new();

    internal static void Initialize()
    {
        VehicleNames.Clear();
        Logger.LogDebug("Initialized: MemoryHooking.");
    }

    internal static void Clear()
    {
        VehicleNames.Clear();
    }

    /// <summary>
    /// The vehicle's display name (e.g. "Buffalo"): the game text of its model's display label, else the model name.
    /// </summary>
    internal static string GetVehicleModelName(Vehicle vehicle)
    {
        if (!vehicle.Exists()) return string.Empty;

        Model model = vehicle.Model;
        if (VehicleNames.TryGetValue(model.Hash, out string name)) return name;

        string label = NativeFunction.Natives.GET_DISPLAY_NAME_FROM_VEHICLE_MODEL<string>(model.Hash);
        name = Localization.DoesTextExist(label) ? Localization.GetText(label) : null;
        if (string.IsNullOrEmpty(name)) name = !string.IsNullOrEmpty(model.Name) ? model.Name : label;
        if (string.IsNullOrEmpty(name)) name = $"0x{model.Hash:X8}";

        VehicleNames[model.Hash] = name;
        return name;
    }

    /// <summary>
    /// The colour of the vehicle's window tint. Its alpha follows the window tint the game reports (0 = clear glass):
    /// 255 * (1 - VLT), VLT being the middle of the configured range of that tint level.
    /// </summary>
    internal static DiffuseTint GetVehicleDiffuseTint(Vehicle vehicle)
    {
        if (!vehicle.Exists()) return default;

        InteractionSettings settings = PRSettingsHolder.ISettings;
        float vlt = (EVehicleTintLevel)NativeFunctions.GetVehicleWindowTint(vehicle) switch
        {
            EVehicleTintLevel.PureBlack => (settings.PureBlackTintMinVLT + settings.PureBlackTintMaxVLT) / 2f,
            EVehicleTintLevel.DarkSmoke => (settings.DarkSmokeTintMinVLT + settings.DarkSmokeTintMaxVLT) / 2f,
            EVehicleTintLevel.LightSmoke => (settings.LightSmokeTintMinVLT + settings.LightSmokeTintMaxVLT) / 2f,
            EVehicleTintLevel.Limo or EVehicleTintLevel.Green => (settings.LimoTintMinVLT + settings.LimoTintMaxVLT) / 2f,
            _ => 100f
        };

        return new DiffuseTint(0, 0, 0, (byte)(255f * (1f - vlt / 100f) + 0.5f));
    }

    /// <summary>
    /// The name of the movement clipset set on the ped (its <see cref="Ped.MovementAnimationSet"/>), or null for the default one.
    /// </summary>
    internal static string GetPedMovementClipset(Ped ped)
    {
        return ped.Exists() ? ped.MovementAnimationSet?.Name : null;
    }

    /// <summary>
    /// The name of the scenario the ped is using, or null if none (of the known ones) is in use.
    /// </summary>
    /// <param name="ped">The ped.</param>
    /// <param name="requireActive">Return null at once unless the ped is using any scenario right now.</param>
    internal static string GetPedScenario(Ped ped, bool requireActive)
    {
        if (!ped.Exists() || (requireActive && !NativeFunctions.IsUsingAnyScenario(ped))) return null;

        foreach (string scenario in KnownScenarios)
        {
            if (NativeFunctions.IsPedUsingScenario(ped, scenario)) return scenario;
        }

        return null;
    }
}

/// <summary>
/// An RGBA colour as the game stores the window tint.
/// </summary>
internal readonly struct DiffuseTint(byte red, byte green, byte blue, byte alpha)
{
    internal readonly byte Red = red;
    internal readonly byte Green = green;
    internal readonly byte Blue = blue;
    internal readonly byte Alpha = alpha;
}
