// Stand-in for the IrrKlang sound library: engines and sounds that keep their state; playing prints "[sound] <file>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IrrKlang;

public struct Vector3D
{
    public float X, Y, Z;

    public Vector3D(float x, float y, float z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public override string ToString() => $"({X:0.##}, {Y:0.##}, {Z:0.##})";
}

public class ISound
{
    private readonly DateTime _endsAt;
    private bool _stopped;

    public ISound(string fileName, Vector3D position, float volume, TimeSpan length)
    {
        FileName = fileName;
        Position = position;
        Volume = volume;
        _endsAt = DateTime.UtcNow + length;
    }

    public string FileName { get; }
    public Vector3D Position { get; set; }
    public float Volume { get; set; }
    public bool Paused { get; set; }
    public bool Finished => _stopped || DateTime.UtcNow >= _endsAt;

    public void Stop() => _stopped = true;
}

public class ISoundEngine : IDisposable
{
    private readonly List<ISound> _sounds = new();
    private readonly HashSet<string> _sources = new(StringComparer.OrdinalIgnoreCase);

    public float SoundVolume { get; set; } = 1f;
    public Vector3D ListenerPosition { get; private set; }
    public Vector3D ListenerLookDirection { get; private set; }

    public ISound Play2D(string soundFileName) => Play(soundFileName, new Vector3D(), "");

    // Looping and sound effects are not modelled: a sound plays once, for the length of its file.
    public ISound Play3D(string soundFileName, float posX, float posY, float posZ, bool playLooped, bool startPaused, bool enableSoundEffects)
    {
        var position = new Vector3D(posX, posY, posZ);
        ISound sound = Play(soundFileName, position, " at " + position);
        sound.Paused = startPaused;
        return sound;
    }

    private ISound Play(string soundFileName, Vector3D position, string where)
    {
        var sound = new ISound(soundFileName, position, SoundVolume, GetLength(soundFileName));
        _sounds.Add(sound);
        Console.WriteLine("[sound] " + soundFileName + where);
        return sound;
    }

    // Length of a PCM .wav file from its header (byte rate at offset 28); unreadable files last no time.
    private static TimeSpan GetLength(string file)
    {
        try
        {
            using var reader = new BinaryReader(File.OpenRead(file));
            // The length is computed as if every file were PCM WAV with a 44-byte header, so for
            // formats such as MP3 or OGG, which IrrKlang decodes and plays for their real
            // duration, the time a sound counts as playing here does not follow its audio.
            if (reader.BaseStream.Length <= 44) return TimeSpan.Zero;
            reader.BaseStream.Position = 28;
            int byteRate = reader.ReadInt32();
            return byteRate <= 0 ? TimeSpan.Zero : TimeSpan.FromSeconds((reader.BaseStream.Length - 44) / (double)byteRate);
        }
        catch (Exception)
        {
            return TimeSpan.Zero;
        }
    }

    public bool IsCurrentlyPlaying(string soundName)
    {
        _sounds.RemoveAll(s => s.Finished);
        return _sounds.Any(s => string.Equals(s.FileName, soundName, StringComparison.OrdinalIgnoreCase));
    }

    public void SetListenerPosition(Vector3D position, Vector3D lookDirection)
    {
        ListenerPosition = position;
        ListenerLookDirection = lookDirection;
    }

    public void Update() => _sounds.RemoveAll(s => s.Finished);

    public void AddSoundSourceFromFile(string fileName) => _sources.Add(fileName);

    public void RemoveAllSoundSources() => _sources.Clear();

    public void StopAllSounds()
    {
        foreach (ISound sound in _sounds) sound.Stop();
        _sounds.Clear();
    }

    public void Dispose() => StopAllSounds();
}
