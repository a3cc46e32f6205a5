/*
 * Shows a menu for calling a small, large or flatbed tow truck to the player's area. Each item's
 * handler runs on its own GameFiber and asks TowUnit for the nearest vehicle suited to that truck
 * type. Only when a vehicle is found does it close the menu and have DispatchController send that
 * truck type to tow it, using the response code from settings. The three handlers differ only in
 * the ETowTruckType they pass. Instance is set by Create and read by IsOpen, and exceptions are
 * logged and shown as an error notification.
 */
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Settings;
using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;
using System;
using System.Threading;
using System.Windows.Forms;
using PolicingRedefined.Backup.Entities;

namespace PolicingRedefined.Backup.Modules.Dispatch.APISelectorMenus;
internal sealed class TowServiceSelector
{
    internal static TowServiceSelector Instance { get; private set; }

    /// <summary>
    /// With ReselectLastItem off and Open resetting the selection, the menu always opens on the
    /// first tow truck option.
    /// </summary>
    private readonly AuroraMenu _menu = new(PRSettingsHolder.LSettings.CallTowTruck) { ReselectLastItem = false };
    private readonly AuroraItem _smallTowTruck = new(PRSettingsHolder.LSettings.SmallTowTruck, PRSettingsHolder.LSettings.CallSmallTowTruckDescription);
    private readonly AuroraItem _largeTowTruck = new(PRSettingsHolder.LSettings.LargeTowTruck, PRSettingsHolder.LSettings.CallLargeTowTruckDescription);
    private readonly AuroraItem _flatbedTowTruck = new(PRSettingsHolder.LSettings.FlatbedTowTruck, PRSettingsHolder.LSettings.CallFlatbedTowTruckDescription);
    internal static bool IsOpen => Instance._menu.Visible;

    /// <summary>
    /// Evaluated on every access, so the dispatch point is taken near the player's position at the
    /// moment an item is chosen, not when the menu was opened.
    /// </summary>
    private static Vector3 DispatchPosition => Helper.MainPlayer.Position.Around2D(5f);
    /// <summary>
    /// Also read on every access, so a changed setting applies to the next dispatch.
    /// </summary>
    private static EBackupResponseCode DispatchCode => PRSettingsHolder.BSettings.ExternalDispatchTowTruck;

    private TowServiceSelector()
    {
        Logger.LogDebug($"Initialized: {nameof(TowServiceSelector)}.");

        _smallTowTruck.Activated += SmallTowTruck_Activated;
        _largeTowTruck.Activated += LargeTowTruck_Activated;
        _flatbedTowTruck.Activated += FlatbedTowTruck_Activated;
        _menu.AddItems(_smallTowTruck, _largeTowTruck, _flatbedTowTruck);
    }
    internal static void Create()
    {
        Instance = new();
    }
    private void SmallTowTruck_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(delegate
        {
            try
            {
                // When no vehicle is returned, the handler exits with the menu still open and adds
                // no notification of its own.
                if (!TowUnit.GetNearestVehicleToTowFromMenu(ETowTruckType.Small, out var vehicleToTow))
                    return;

                // The menu is closed before the dispatch request is made.
                Close();
                DispatchController.DispatchTowTruckToPositionAndTowVehicle(DispatchPosition, ETowTruckType.Small, DispatchCode, vehicleToTow);
            }
            catch (ThreadAbortException) { } //the thread should be aborted when the call ends.
#pragma warning disable CS0168
            catch (Exception ex)
            {
                Logger.LogException(ex, $"TowServiceSelector.cs: {nameof(SmallTowTruck_Activated)}");
                BasicUI.DisplayErrorNotification();
            }
#pragma warning restore CS0168
        }, $"{nameof(TowServiceSelector)}.{nameof(SmallTowTruck_Activated)}");
    }
    private void LargeTowTruck_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(delegate
        {
            try
            {
                // Same flow as the small tow truck handler, but with the large truck type.
                if (!TowUnit.GetNearestVehicleToTowFromMenu(ETowTruckType.Large, out var vehicleToTow))
                    return;
                
                Close();
                DispatchController.DispatchTowTruckToPositionAndTowVehicle(DispatchPosition, ETowTruckType.Large, DispatchCode, vehicleToTow);
            }
            catch (ThreadAbortException) { } //the thread should be aborted when the call ends.
#pragma warning disable CS0168
            catch (Exception ex)
            {
                Logger.LogException(ex, $"TowServiceSelector.cs: {nameof(LargeTowTruck_Activated)}");
                BasicUI.DisplayErrorNotification();
            }
#pragma warning restore CS0168
        }, $"{nameof(TowServiceSelector)}.{nameof(LargeTowTruck_Activated)}");
    }
    private void FlatbedTowTruck_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(delegate
        {
            try
            {
                // Same flow again, with the flatbed type used both for choosing the vehicle and
                // for the dispatch.
                if (!TowUnit.GetNearestVehicleToTowFromMenu(ETowTruckType.Flatbed, out var vehicleToTow))
                    return;

                Close();
                DispatchController.DispatchTowTruckToPositionAndTowVehicle(DispatchPosition, ETowTruckType.Flatbed, DispatchCode, vehicleToTow);
            }
            catch (ThreadAbortException) { } //the thread should be aborted when the call ends.
#pragma warning disable CS0168
            catch (Exception ex)
            {
                Logger.LogException(ex, $"TowServiceSelector.cs: {nameof(FlatbedTowTruck_Activated)}");
                BasicUI.DisplayErrorNotification();
            }
#pragma warning restore CS0168
        }, $"{nameof(TowServiceSelector)}.{nameof(FlatbedTowTruck_Activated)}");
    }

    private void Close()
    {
        _menu.Close();
    }
    internal void Open()
    {
        // Resets the highlight to the first item and refreshes the index before showing, so each
        // opening starts from the top.
        _menu.CurrentSelection = 0;
        _menu.RefreshIndex();
        _menu.Open();
    }
}
