using System;
using RAGENativeUI;
using RAGENativeUI.Elements;
using RAGENativeUI.PauseMenu;
using Rage;
using static System.String;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;
using System.Drawing;
using System.Threading;

namespace PolicingRedefined.Interaction.Modules.General
{
	/// <summary>
	/// Full-screen view for search item results
	/// </summary>
	internal sealed class SearchItemsResultFullScreenView
	{
		/// <summary>
		/// The instance of the <see cref="SearchItemsResultFullScreenView" /> class.
		/// </summary>
		internal static SearchItemsResultFullScreenView Instance { get; private set; }

		/// <summary>
		/// Whether the full-screen view is currently visible
		/// </summary>
		internal static bool IsOpen => Instance?._view?.Visible ?? false;

		#region Fields

		/// <summary>
		/// The tab view for the search item results
		/// </summary>
		private readonly TabView _view;

		/// <summary>
		/// The fiber/process for the search item results full-screen view
		/// </summary>
		private GameFiber _process;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchItemsResultFullScreenView" /> class.
		/// </summary>
		private SearchItemsResultFullScreenView()
		{
			_view = new TabView(PRSettingsHolder.LSettings.SearchItemsResults)
			{
				PauseGame = PRSettingsHolder.ISettings.SearchItemsResultsFullScreenPauseGame,
				PlayBackgroundEffect = PRSettingsHolder.ISettings.SearchItemsResultsFullScreenBlur,
				Name = $"Policing ~b~Redefined~s~ ~y~v{Helper.PluginVersion}~s~",
				Photo = new Sprite("3dtextures", "mpgroundlogo_cops", new Point(), new Size()),
			};
			_view.OnMenuClose += OnMenuClose;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Creates the search item results singleton
		/// </summary>
		internal static void Create()
		{
			if (!PRSettingsHolder.ISettings.SearchItemsResultsFullScreen)
			{
				Logger.LogDebug($"{nameof(SearchItemsResultFullScreenView)}: Feature is disabled in settings, skipping initialization.");
				return;
			}

			Instance = new SearchItemsResultFullScreenView();
		}

		/// <summary>
		/// Shows the search item results
		/// </summary>
		/// <param name="title">The secondary header title text</param>
		/// <param name="results">The formatted results string</param>
		internal void Open(string title, string results)
		{
			if (_view.Visible) return;

			_view.Clear();
			_view.AddTab(new TabTextItem(title, Empty, results));

			_view.RefreshIndex();
			_view.Visible = true;

			_process = GameFiber.StartNew(Process, $"{nameof(SearchItemsResultFullScreenView)}.{nameof(Process)}");
		}

		/// <summary>
		/// Closes the full-screen view and ends the necessary process
		/// </summary>
		private void Close()
		{
			if (_view.Visible)
				_view.Visible = false;

			_process.AbortSafe();
		}

		#endregion

		#region Events

		private void OnMenuClose(object sender, EventArgs e) => Close();

		#endregion

		/// <summary>
		/// The tab view full-screen search item results process
		/// </summary>
		private void Process()
		{
			try
			{
				while (EntryPoint.IsOnDuty && _view.Visible)
				{
					GameFiber.Yield();
					_view.Update();
				}
			}
			catch (ThreadAbortException)
			{
				// Deliberately left blank. Ignore, but don't pass this. Should end the process completely
			}
			catch (Exception e)
			{
				Logger.LogException(e, $"{nameof(SearchItemsResultFullScreenView)}.cs: {nameof(Process)}");
				BasicUI.DisplayErrorNotification();

				if (_view.Visible)
					Close();
			}
		}
	}
}
