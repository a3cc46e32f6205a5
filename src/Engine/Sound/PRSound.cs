/*
 * Maps known audio files in a plugin folder to sound contexts and plays them through two irrKlang
 * engines, one for flat playback and one for positional playback. LoadAllSounds scans the folder,
 * and each recognised file becomes a PRSound whose constructor registers that file with both
 * engines. Each play call looks up the context, returns quietly if no file was loaded for it, and
 * does the playback on a new game fiber. Positional playback keeps the listener on the gameplay
 * camera and the source on its position each tick until the sound stops or the player goes off
 * duty. Clear stops and disposes both engines, which are readonly fields and are not recreated
 * here.
 */
using System;
using System.Collections.Generic;
using System.IO;

using IrrKlang;

using Rage;

using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Extensions;

namespace PolicingRedefined.Engine.Sound;

internal sealed class PRSound
{
    /// <summary>
    /// A relative path, so it resolves against the process working directory; the trailing slash
    /// matters because file names are appended to it directly.
    /// </summary>
    internal const String SoundFolder = "plugins/LSPDFR/PolicingRedefined/Audio/";

    internal String FileName;
    internal readonly String FileLocation;

    internal PRSound(String fileName)
    {
        FileName = fileName;
        FileLocation = $"{SoundFolder}{fileName}";
        // Building a PRSound has the side effect of adding its file as a source on both engines.
        PRSoundPlayer.RegisterSoundFile(FileLocation);
    }
}

internal static class PRSoundPlayer
{
    /// <summary>
    /// Filled only by LoadAllSounds; a context with no file found simply has no entry.
    /// </summary>
    private static readonly Dictionary<ESoundContext, PRSound> SoundDictionary = new();

    private static readonly ISoundEngine SoundEngine2D = new() { SoundVolume = 0.75f };
    private static readonly ISoundEngine SoundEngine3D = new() { SoundVolume = 0.75f };

    internal static void PlaySound2D(ESoundContext soundContext)
    {
        // An unloaded context is a silent no-op with no log line.
        if (!SoundDictionary.TryGetValue(soundContext, out PRSound soundData)) return;

        Logger.LogDebug($"{nameof(PRSoundPlayer)}: Playing '{soundContext}'.");
        GameFiber.StartNew(() =>
        {
            SoundEngine2D.Play2D(soundData.FileLocation);
        });
    }

    internal static void PlaySound3D(ESoundContext soundContext, Vector3 position)
    {
        if (!SoundDictionary.TryGetValue(soundContext, out PRSound soundData)) return;

        Logger.LogDebug($"{nameof(PRSoundPlayer)}: Playing 3D '{soundContext}'.");

        GameFiber.StartNew(() =>
        {
            // The listener is placed before the sound starts, so its first audible frame already
            // uses the current camera.
            SoundEngine3D.SetListenerPosition(NativeFunctions.GetGameplayCamCoord().ToAudio3D(), GetInverseCameraDirection());

            ISound source = SoundEngine3D.Play3D(soundData.FileLocation, position.X, position.Y, position.Z, false, false, true);
            // The fixed position is wrapped in a lambda so both overloads share one update loop.
            Update3DAudioPosition(source, () => position, soundData.FileLocation);
        });
    }

    internal static void PlaySound3D(ESoundContext soundContext, Func<Vector3> dynamicPosition)
    {
        if (!SoundDictionary.TryGetValue(soundContext, out PRSound soundData)) return;

        Logger.LogDebug($"{nameof(PRSoundPlayer)}: Playing 3D '{soundContext}'.");

        GameFiber.StartNew(() =>
        {
            SoundEngine3D.SetListenerPosition(NativeFunctions.GetGameplayCamCoord().ToAudio3D(), GetInverseCameraDirection());

            // The delegate is read once here for the start position and then again on every tick
            // of the update loop.
            Vector3D initialPos = dynamicPosition().ToAudio3D();
            ISound source = SoundEngine3D.Play3D(soundData.FileLocation, initialPos.X, initialPos.Y, initialPos.Z, false, false, true);
            Update3DAudioPosition(source, dynamicPosition, soundData.FileLocation);
        });
    }

    internal static void LoadAllSounds()
    {
        // If the folder is missing, the previously loaded entries are kept.
        if (!Directory.Exists(PRSound.SoundFolder)) return;
        // Clearing first stops Add from throwing on duplicate keys when sounds are loaded again.
        SoundDictionary.Clear();

        String[] soundFiles = Directory.GetFiles(PRSound.SoundFolder);
        foreach (String sound in soundFiles)
        {
            String fileName = Path.GetFileName(sound);
            switch (fileName)
            {
                case "Cuffs.wav":
                    SoundDictionary.Add(ESoundContext.Cuffs, new PRSound(fileName));
                    break;
                case "RetrieveVehicleWeapon.wav":
                    SoundDictionary.Add(ESoundContext.RetrieveVehicleWeapon, new PRSound(fileName));
                    break;
                case "Breathalyzer.wav":
                    SoundDictionary.Add(ESoundContext.Breathalyzer, new PRSound(fileName));
                    break;
                case "PanicButton.wav":
                    SoundDictionary.Add(ESoundContext.PanicButton, new PRSound(fileName));
                    break;
            }

            // Logged for every file in the folder, including ones that match no case.
            Logger.LogDebug($"Loaded sound '{fileName}'.");
        }
    }

    internal static void RegisterSoundFile(String filePath)
    {
        SoundEngine2D.AddSoundSourceFromFile(filePath);
        SoundEngine3D.AddSoundSourceFromFile(filePath);
    }

    internal static void Clear()
    {
        SoundEngine2D.StopAllSounds();
        SoundEngine2D.RemoveAllSoundSources();
        SoundEngine2D.Dispose();

        SoundEngine3D.StopAllSounds();
        SoundEngine3D.RemoveAllSoundSources();
        SoundEngine3D.Dispose();
    }

    private static void Update3DAudioPosition(ISound sound, Func<Vector3> getSoundPosition, String soundName)
    {
        // The check is by file name, so another copy of the same file still playing keeps this
        // loop running.
        while (EntryPoint.IsOnDuty && SoundEngine3D.IsCurrentlyPlaying(soundName))
        {
            // Yielding first lets the game advance a frame before each position update.
            GameFiber.Yield();
            SoundEngine3D.SetListenerPosition(NativeFunctions.GetGameplayCamCoord().ToAudio3D(), GetInverseCameraDirection());
            sound.Position = getSoundPosition().ToAudio3D();
            SoundEngine3D.Update();
        }
    }

    private static Vector3D GetInverseCameraDirection()
    {
        // The camera-relative heading is turned into a direction vector and negated before being
        // used as the listener's facing.
        Vector3 inverseDirection = -MathHelper.ConvertHeadingToDirection(NativeFunctions.GetGameplayCamRelativeHeading());
        return inverseDirection.ToAudio3D();
    }
}
