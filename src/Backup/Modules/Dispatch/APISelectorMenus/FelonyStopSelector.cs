/*
 * Shows a two-item menu for starting a felony stop on the current pullover, in either automatic or
 * manual mode. IsOpen and Open are reached through the static Instance, which Create sets, so
 * Create must run first. Each item's handler runs on a new GameFiber, passes the shared
 * EnsureRequirements check, then applies its own mode-specific check. Only after that does it
 * close the menu and call TrafficStopController.CreateFelonyStop with the chosen mode. Exceptions
 * are logged and reported with an error notification, while a thread abort is swallowed silently.
 */
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using PolicingRedefined.Settings;
using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;
using System;
using System.Threading;
using System.Windows.Forms;

namespace PolicingRedefined.Backup.Modules.Dispatch.APISelectorMenus;
internal sealed class FelonyStopSelector
{
    internal static FelonyStopSelector Instance { get; private set; }

    /// <summary>
    /// With ReselectLastItem off and Open resetting the selection, the menu always opens
    /// highlighting the first item.
    /// </summary>
    private readonly AuroraMenu _menu = new(PRSettingsHolder.LSettings.FelonyStopInitiate) { ReselectLastItem = false };
    private readonly AuroraItem _auto = new(PRSettingsHolder.LSettings.Auto, PRSettingsHolder.LSettings.FelonyStopInitiateDescription);
    private readonly AuroraItem _manual = new(PRSettingsHolder.LSettings.Manual, PRSettingsHolder.LSettings.FelonyStopInitiateDescription);
    /// <summary>
    /// Reads Instance, so it can only be used once Create has run.
    /// </summary>
    internal static bool IsOpen => Instance._menu.Visible;

    private FelonyStopSelector()
    {
        Logger.LogDebug($"Initialized: {nameof(FelonyStopSelector)}.");

        _auto.Activated += Auto_Activated;
        _manual.Activated += Manual_Activated;
        _menu.AddItems(_auto, _manual);
    }
    internal static void Create()
    {
        Instance = new();
    }
    private void Auto_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        // The work runs on a separate fiber named after the class and handler, so log entries and
        // fiber names identify which item started it.
        GameFiber.StartNew(delegate
        {
            try
            {
                if (!EnsureRequirements())
                    return;

                // Auto mode is refused only when both conditions hold. For example, with no active
                // traffic stop backup and FelonyStopAutoDispatchUnits at 0, the menu closes with a
                // notice. With the setting at 2, the stop proceeds even though no units are
                // active.
                if (DispatchController.ActiveTrafficStopBackup.Count == 0 && PRSettingsHolder.BSettings.FelonyStopAutoDispatchUnits <= 0)
                {
                    Close();
                    BasicUI.DisplayNotification($"~r~{PRSettingsHolder.LSettings.FelonyStop}~s~", PRSettingsHolder.LSettings.FelonyStopNoPulloverBackup);
                    return;
                }

                // The menu is closed before the felony stop is created.
                Close();
                TrafficStopController.CreateFelonyStop(EFelonyStopType.Auto);
            }
            catch (ThreadAbortException) { } //the thread should be aborted when the call ends.
#pragma warning disable CS0168
            catch (Exception ex)
            {
                Logger.LogException(ex, $"FelonyStopSelector.cs: {nameof(Auto_Activated)}");
                BasicUI.DisplayErrorNotification();
            }
#pragma warning restore CS0168
        }, $"{nameof(FelonyStopSelector)}.{nameof(Auto_Activated)}");
    }
    private void Manual_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(delegate
        {
            try
            {
                if (!EnsureRequirements())
                    return;

                // Manual mode is refused while any traffic stop backup is still responding. Unlike
                // the other refusals, this path leaves the menu open.
                if (DispatchController.RespondingTrafficStopBackup.Count != 0)
                {
                    BasicUI.DisplayNotification($"~r~{PRSettingsHolder.LSettings.FelonyStop}~s~", PRSettingsHolder.LSettings.FelonyStopManualRespondingUnits);
                    return;
                }

                Close();
                TrafficStopController.CreateFelonyStop(EFelonyStopType.Manual);
            }
            catch (ThreadAbortException) { } //the thread should be aborted when the call ends.
#pragma warning disable CS0168
            catch (Exception ex)
            {
                Logger.LogException(ex, $"FelonyStopSelector.cs: {nameof(Manual_Activated)}");
                BasicUI.DisplayErrorNotification();
            }
#pragma warning restore CS0168
        }, $"{nameof(FelonyStopSelector)}.{nameof(Manual_Activated)}");
    }

    private void Close()
    {
        _menu.Close();
    }
    internal void Open()
    {
        // Resets the highlight to the first item and refreshes the index before showing, so a
        // previous selection is not carried over.
        _menu.CurrentSelection = 0;
        _menu.RefreshIndex();
        _menu.Open();
    }
    /// <summary>
    /// Checks the pullover first, so at most one notification is shown. It returns false after
    /// closing the menu and notifying when there is no current pullover or a felony stop is already
    /// active.
    /// </summary>
    private bool EnsureRequirements()
    {
        if (Functions.GetCurrentPullover() is null)
        {
            Close();
            BasicUI.DisplayNotification($"~r~{PRSettingsHolder.LSettings.FelonyStop}~s~", PRSettingsHolder.LSettings.FelonyStopNoPullover);
            return false;
        }
        else if (TrafficStopController.IsFelonyStopActive)
        {
            Close();
            BasicUI.DisplayNotification($"~r~{PRSettingsHolder.LSettings.FelonyStop}~s~", PRSettingsHolder.LSettings.FelonyStopAlreadyActive);
            return false;
        }

        return true;
    }
}
