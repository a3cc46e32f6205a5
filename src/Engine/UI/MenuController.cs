/*
 * Owns the shared menu and timer bar pools and runs a fiber that processes menus and draws timer
 * bars on each tick while the player is on duty.
 */
#region Usings

using System;
using System.Threading;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;

#endregion

namespace PolicingRedefined.Engine.UI;

internal static class MenuController
{
	internal static readonly MenuPool MenuPool = new();
	internal static readonly TimerBarPool TimerBarPool = new();
	
	private static GameFiber? _process;

	internal static void Initialize()
	{
		Logger.LogDebug("Initialized: MenuController.");
		_process = GameFiber.StartNew(Process, "MenuController.Process");
	}

	internal static void Clear()
	{
		MenuPool.CloseAllMenus();
		MenuPool.ClearAllMenus();
		MenuPool.Clear();
		TimerBarPool.Clear();
		Logger.LogDebug("MenuController: Cleared.");

		// The fiber is ended only after the pools have been emptied.
		_process.AbortSafe();
	}

	private static void Process()
	{
		try
		{
			while (EntryPoint.IsOnDuty)
			{
				GameFiber.Yield();
				MenuPool.ProcessMenus();
				TimerBarPool.Draw();
			}
		}
		catch (ThreadAbortException)
		{
		}
		catch (Exception ex)
		{
			// Any other failure is logged and shown as an error notification, and the loop is not
			// restarted.
			Logger.LogException(ex, "MenuController.cs: Process");
			BasicUI.DisplayErrorNotification();
		}
	}
}
