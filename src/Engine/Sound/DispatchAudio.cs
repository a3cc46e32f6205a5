/*
 * Queues scanner audio strings and plays them one at a time on a single game fiber. It also builds
 * audio strings for licence plates and response codes. PlayDispatchAudio enqueues an entry and
 * starts the fiber only when none is alive. The fiber dequeues an entry only while the audio
 * engine is free, and it ends when the queue empties or the player goes off duty. Clear aborts the
 * fiber and drops everything queued.
 */
using System;
using System.Collections.Generic;

using LSPD_First_Response.Mod.API;

using Rage;

using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;

namespace PolicingRedefined.Engine.Sound;

internal static class DispatchAudio
{
    internal const String PoliceUnitAudio = "PR_UnitPolice";
    internal const String TowUnitAudio = "PR_UnitTowTruck";
    internal const String PrisonerTransportUnitAudio = "PR_UnitPrisonerTransport";
    internal const String FireUnitAudio = "PR_UnitFire";
    internal const String EMSUnitAudio = "PR_UnitEMS";
    internal const String GenericUnitAudio = "PR_UnitGeneric";

    /// <summary>
    /// Shared between callers and the playback fiber, which is the only code that dequeues from it.
    /// </summary>
    private static readonly Queue<String> AudioQueue = new();
    private static GameFiber _queueProcess;

    internal static void PlayDispatchAudio(String audioLines)
    {
        // Only the head is compared, ignoring case, so a copy of an entry further back is still
        // queued.
        if (AudioQueue.Count > 0 && AudioQueue.Peek().Equals(audioLines, StringComparison.OrdinalIgnoreCase)) return;

        AudioQueue.Enqueue(audioLines);

        // A live fiber will reach the new entry itself, so a second one is not started.
        if (_queueProcess is { IsAlive: true }) return;
        PlayQueuedAudio();
    }

    internal static void Clear()
    {
        Logger.LogDebug($"{nameof(DispatchAudio)}: Cleared.");
        _queueProcess.AbortSafe();
        _queueProcess = null;

        AudioQueue.Clear();
    }

    internal static String GetLicensePlateAudio(Vehicle vehicle)
    {
        if (String.IsNullOrWhiteSpace(vehicle.LicensePlate)) return "";
        // One 50% roll per plate picks the low or high prefix for all middle characters not forced
        // otherwise.
        Boolean useLowPitch = Helper.GetRandomChance(50);
        List<String> platePartsAudio = [];

        // The first and last characters always get PR_H_. Middle characters get a pitch prefix,
        // and anything that is not a letter or digit is skipped. For example, "AB12" gives PR_H_A,
        // PR_L_B or PR_H_B, then PR_M_1 (40%) or the plate's low/high prefix, and PR_H_2.
        Char firstChar = vehicle.LicensePlate[0];
        if (Char.IsLetterOrDigit(firstChar))
        {
            platePartsAudio.Add($"PR_H_{firstChar}");
        }

        for (Int32 i = 1; i < vehicle.LicensePlate.Length - 1; i++)
        {
            Char current = vehicle.LicensePlate[i];
            // A character equal to the next one is forced to the high prefix by both pitch
            // helpers.
            Boolean sameAsNext = current == vehicle.LicensePlate[i + 1];

            if (Char.IsLetter(current))
            {
                platePartsAudio.Add($"{GetLetterPitch(useLowPitch, sameAsNext)}{current}");
                continue;
            }

            if (Char.IsDigit(current))
            {
                platePartsAudio.Add($"{GetDigitPitch(useLowPitch, sameAsNext)}{current}");
            }
        }

        Char lastChar = vehicle.LicensePlate[vehicle.LicensePlate.Length - 1];
        if (Char.IsLetterOrDigit(lastChar))
        {
            platePartsAudio.Add($"PR_H_{lastChar}");
        }

        return platePartsAudio.Join(" ");
    }

    /// <summary>
    /// Any code not listed falls back to the code-one line.
    /// </summary>
    internal static String GetResponseCodeAudio(EBackupResponseCode responseCode)
        => responseCode switch
        {
            EBackupResponseCode.Code1 => "PR_RespondingCodeOne",
            EBackupResponseCode.Code2 => "PR_RespondingCodeTwo",
            EBackupResponseCode.Code3 => "PR_RespondingCodeThree",
            _ => "PR_RespondingCodeOne"
        };

    private static void PlayQueuedAudio()
    {
        _queueProcess = GameFiber.StartNew(() =>
        {
            // Leaving duty ends the fiber with entries still queued. The next PlayDispatchAudio
            // call then starts a new one.
            while (EntryPoint.IsOnDuty && AudioQueue.Count > 0)
            {
                // The yield runs before the busy check, so a busy audio engine makes the loop wait
                // one frame per pass.
                GameFiber.Yield();
                if (Functions.GetIsAudioEngineBusy()) continue;

                String bufferedAudio = AudioQueue.Dequeue();
                Logger.LogDebug($"Dispatch audio played: {bufferedAudio}");

                Functions.PlayScannerAudio(bufferedAudio);
            }
        }, $"{nameof(DispatchAudio)}.{nameof(PlayQueuedAudio)}");
    }

    private static String GetLetterPitch(Boolean useLowPitch, Boolean sameAsNext)
    {
        if (sameAsNext) return "PR_H_";
        return useLowPitch ? "PR_L_" : "PR_H_";
    }

    private static String GetDigitPitch(Boolean useLowPitch, Boolean sameAsNext)
    {
        if (sameAsNext) return "PR_H_";
        if (Helper.GetRandomChance(40)) return "PR_M_";
        return useLowPitch ? "PR_L_" : "PR_H_";
    }
}
