/*
 * Loads the plugin's four INI settings files into objects held in static properties of
 * PRSettingsHolder. Load fills each settings subclass by reflection from its own file and then
 * calls that subclass's Finish hook. LoadAllSettings first resets every holder property to null,
 * then assigns and loads each kind in a fixed order: interaction, backup, prop, localization.
 */
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.IO;

namespace PolicingRedefined.Settings;

internal abstract class PRSettings
{
    private readonly string _path;

    private readonly bool _withLogging;

    private IniReflector _iniReflector;

    private static PRSettingsHolder _settingsHolder;

    protected abstract void Finish();

    internal PRSettings(string path, bool withLogging = true)
    {
        _path = path;
        _withLogging = withLogging;
    }

    /// <summary>
    /// The reflector reads into this instance's fields and is cleared before Finish runs, so Finish
    /// sees values that came from the file.
    /// </summary>
    internal void Load()
    {
        _iniReflector = new IniReflector(_path, GetType());
        _iniReflector.Read(this, _withLogging);
        _iniReflector.Clear();
        Finish();
    }

    internal static void LoadAllSettings()
    {
        // Creating the holder nulls all four static properties, so a reload starts empty and any
        // kind not yet loaded reads as null.
        _settingsHolder = new();

        Logger.LogDebug("Loading Settings: Interaction.");
        _settingsHolder.SetInteractionSettings(new(@"plugins/LSPDFR/PolicingRedefined/Settings/InteractionSettings.ini"));
        // Each instance is stored in the holder before Load is called on it, so the static
        // property already points to it while its fields are being filled.
        PRSettingsHolder.ISettings.Load();

        Logger.LogDebug("Loading Settings: Backup.");
        _settingsHolder.SetBackupSettings(new(@"plugins/LSPDFR/PolicingRedefined/Settings/BackupSettings.ini"));
        PRSettingsHolder.BSettings.Load();

        Logger.LogDebug("Loading Settings: Prop.");
        _settingsHolder.SetPropSettings(new(@"plugins/LSPDFR/PolicingRedefined/Settings/PropSettings.ini"));
        PRSettingsHolder.PSettings.Load();

        Logger.LogDebug("Loading Settings: Localization.");
        _settingsHolder.SetLocalizationSettings(new(@"plugins/LSPDFR/PolicingRedefined/Settings/LocalizationSettings.ini"));
        PRSettingsHolder.LSettings.Load();
    }
}

internal sealed class PRSettingsHolder
{
    internal static InteractionSettings ISettings { get; private set; }

    internal static BackupSettings BSettings { get; private set; }

    internal static PropSettings PSettings { get; private set; }

    internal static LocalizationSettings LSettings { get; private set; }

    internal PRSettingsHolder()
    {
        ISettings = null;
        BSettings = null;
        PSettings = null;
        LSettings = null;
    }

    internal void SetInteractionSettings(InteractionSettings interactionSettings) => ISettings = interactionSettings;

    internal void SetBackupSettings(BackupSettings backupSettings) => BSettings = backupSettings;

    internal void SetPropSettings(PropSettings propSettings) => PSettings = propSettings;

    internal void SetLocalizationSettings(LocalizationSettings localizationSettings) => LSettings = localizationSettings;
}
