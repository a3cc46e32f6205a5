/*
 * Turns a backup response code into an on-screen dispatch message and matching dispatch audio,
 * then plays both. Message text comes from localized settings, with the colored code name inserted
 * into the BackupDispatched format string. Audio strings are space-separated clip names passed to
 * DispatchAudio. The Play methods show and play; the Get methods only build strings.
 */
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Settings;
using PolicingRedefined.Engine.Sound;
using Rage;

namespace PolicingRedefined.Backup.Modules.Dispatch;

internal static class DispatchVisualController
{
    internal const string DispatchRequestAirAudio = "PR_DispatchingAirUnit";
    internal const string DispatchPanicRequestAudio = "PR_AttentionAllUnits PR_AllUnitsRespond";

    /// <summary>
    /// The message stays up for 4500 ms; audio plays only when GetDispatchRequestAudio returns
    /// non-null.
    /// </summary>
    internal static void PlayDispatchRequest(EBackupResponseCode responseCode, string unitAudio, bool isSwat = false)
    {
        GeneralAnimations.DispatchRequestAnimation(GetDispatchRequest(responseCode), 4500);
        
        var audio = GetDispatchRequestAudio(responseCode, unitAudio, isSwat);
        if (audio == null) return;
        DispatchAudio.PlayDispatchAudio(audio);
    }
    
    internal static void PlayDispatchRequestAir()
    {
        GeneralAnimations.DispatchRequestAnimation(GetDispatchRequestAir(), 4500);
        DispatchAudio.PlayDispatchAudio(DispatchRequestAirAudio);
    }

    /// <summary>
    /// This shows a plain notification with no animation and always reports Code 3.
    /// </summary>
    internal static void PlayPanicButton(bool playSound)
    {
        if (playSound) PRSoundPlayer.PlaySound2D(ESoundContext.PanicButton);

        // The wait blocks the calling fiber for the full 2 s, so this must run on a fiber that may
        // pause.
        GameFiber.Wait(2000); //Wait for 2s
        Game.DisplayNotification(GetDispatchRequest(EBackupResponseCode.Code3));

        DispatchAudio.PlayDispatchAudio(DispatchPanicRequestAudio); //Play audio
    }

    internal static void PlayGroupDispatchRequest(EBackupResponseCode responseCode)
    {
        GeneralAnimations.DispatchRequestAnimation(GetDispatchRequest(responseCode), 4500);
        DispatchAudio.PlayDispatchAudio(GetDispatchGroupRequestAudio(responseCode));
    }

    internal static string GetDispatchRequest(EBackupResponseCode responseCode)
    {
        return string.Format(PRSettingsHolder.LSettings.BackupDispatched, ResponseCodeToString(responseCode));
    }
    
    /// <summary>
    /// A non-empty unitAudio is followed by the response-code clips; otherwise SWAT requests get
    /// their own clip and anything else gets null, meaning silence.
    /// </summary>
    internal static string GetDispatchRequestAudio(EBackupResponseCode responseCode, string unitAudio, bool isSwat = false)
    {
        if (!string.IsNullOrEmpty(unitAudio)) return $"{unitAudio} {DispatchAudio.GetResponseCodeAudio(responseCode)}";
        return isSwat ? "PR_DispatchingSwat" : null;
    }

    internal static string GetDispatchRequestAir()
    {
        return string.Format(PRSettingsHolder.LSettings.BackupDispatched, $"~r~{PRSettingsHolder.LSettings.AirSupport}~s~");
    }

    internal static string GetDispatchGroupRequestAudio(EBackupResponseCode responseCode)
    {
        return $"PR_AttentionAllUnits {DispatchAudio.GetResponseCodeAudio(responseCode)}";
    }

    /// <summary>
    /// Code 3 is shown in red, others in yellow; unlisted values fall back to the Code 1 text.
    /// </summary>
    private static string ResponseCodeToString(EBackupResponseCode responseCode)
    {
        return responseCode switch
        {
            EBackupResponseCode.Code1 => "~y~" + PRSettingsHolder.LSettings.BackupCode1 + "~s~",
            EBackupResponseCode.Code2 => "~y~" + PRSettingsHolder.LSettings.BackupCode2 + "~s~",
            EBackupResponseCode.Code3 => "~r~" + PRSettingsHolder.LSettings.BackupCode3 + "~s~",
            _ => "~y~" + PRSettingsHolder.LSettings.BackupCode1
        };
    }
}
