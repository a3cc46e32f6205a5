using System;
using System.Net;
using System.Threading;

using PolicingRedefined.Engine.Utility;

using Rage;

namespace PolicingRedefined.Engine.Network;

/// <summary>
/// Asks the update address for the latest version (plain text, e.g. "1.2.0") and tells the player when it's newer than this one.
/// </summary>
internal static class UpdateChecker
{
    private const int TimeoutMs = 5000;

    /// <summary>
    /// The address answering with the latest version. None is written into the code: null skips the check.
    /// </summary>
    internal static string UpdateAddress { get; set; }

    internal static void CheckForUpdates()
    {
        string address = UpdateAddress;
        if (string.IsNullOrWhiteSpace(address))
        {
            Logger.LogDebug($"{nameof(UpdateChecker)}: No update address set, skipping the update check.");
            return;
        }

        GameFiber.StartNew(() =>
        {
            try
            {
                string latest = null, error = null;
                Thread request = new(() => latest = DownloadLatestVersion(address, out error)) { IsBackground = true };
                request.Start();

                // The request runs on its own thread so the game doesn't wait on the network.
                GameFiber.WaitWhile(() => request.IsAlive, TimeoutMs + 1000);
                if (!request.Join(0))
                {
                    Logger.LogWarn($"{nameof(UpdateChecker)}: The update check timed out.");
                    return;
                }

                if (error != null)
                {
                    Logger.LogWarn($"{nameof(UpdateChecker)}: Update check failed: {error}");
                    return;
                }

                if (!Version.TryParse(latest?.Trim() ?? string.Empty, out Version latestVersion)
                    || !Version.TryParse(Helper.PluginVersion, out Version currentVersion))
                {
                    Logger.LogWarn($"{nameof(UpdateChecker)}: Could not read the latest version from '{address}'.");
                    return;
                }

                if (latestVersion > currentVersion)
                {
                    Logger.LogDebug($"{nameof(UpdateChecker)}: Update available ({currentVersion} -> {latestVersion}).");
                    Game.DisplayNotification($"~b~Policing Redefined~s~~n~A new version is available: ~g~{latestVersion}~s~ (installed: ~y~{currentVersion}~s~).");
                }
                else
                {
                    Logger.LogDebug($"{nameof(UpdateChecker)}: Up to date ({currentVersion}).");
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, $"{nameof(UpdateChecker)}.cs: {nameof(CheckForUpdates)}");
            }
        }, $"{nameof(UpdateChecker)}.{nameof(CheckForUpdates)}");
    }

    // Runs off the game's fibers: reports failures through error instead of logging.
    private static string DownloadLatestVersion(string address, out string error)
    {
        error = null;
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address);
            request.Timeout = TimeoutMs;
            request.ReadWriteTimeout = TimeoutMs;

            using WebResponse response = request.GetResponse();
            using System.IO.StreamReader reader = new(response.GetResponseStream());
            return reader.ReadToEnd();
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return null;
        }
    }
}
