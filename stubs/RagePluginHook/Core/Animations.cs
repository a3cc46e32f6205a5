// Stand-in for RagePluginHook's Rage API: which entity plays which animation since when (a hook for natives and ped tasks, not in real Rage).
using System;
using System.Collections.Generic;

namespace Rage.StandIn;

public static class Animations
{
    private static readonly Dictionary<Entity, List<Playing>> ByEntity = new();

    /// <summary>How long an animation plays when its length is not given, in ms.</summary>
    public static int DefaultDuration { get; set; } = 1000;

    /// <summary>Starts an animation; <paramref name="duration"/> below 0 loops until stopped.</summary>
    public static bool Play(Entity entity, string dictionary, string name, int duration, float startPhase = 0f)
    {
        if (entity == null)
        {
            return false;
        }

        lock (ByEntity)
        {
            if (!ByEntity.TryGetValue(entity, out List<Playing> list))
            {
                ByEntity[entity] = list = new List<Playing>();
            }

            list.RemoveAll(p => Same(p, dictionary, name));
            long start = GameLoop.Now - (duration > 0 ? (long)(startPhase * duration) : 0);
            list.Add(new Playing(dictionary, name, start, duration));
        }

        return true;
    }

    /// <summary>Stops every animation of the entity.</summary>
    public static bool Stop(Entity entity)
    {
        lock (ByEntity)
        {
            return entity != null && ByEntity.Remove(entity);
        }
    }

    public static bool IsPlaying(Entity entity, string dictionary, string name) => Find(entity, dictionary, name) != null;

    /// <summary>The phase (0 to 1) of a playing animation; 1 once it is over or when it never played.</summary>
    public static float CurrentTime(Entity entity, string dictionary, string name)
    {
        Playing playing = Find(entity, dictionary, name);
        if (playing == null)
        {
            return 1f;
        }

        long elapsed = GameLoop.Now - playing.Start;
        return playing.Duration > 0 ? Math.Min(1f, elapsed / (float)playing.Duration) : elapsed % DefaultDuration / (float)DefaultDuration;
    }

    private static Playing Find(Entity entity, string dictionary, string name)
    {
        if (entity == null)
        {
            return null;
        }

        lock (ByEntity)
        {
            return ByEntity.TryGetValue(entity, out List<Playing> list)
                ? list.Find(p => Same(p, dictionary, name) && (p.Duration < 0 || GameLoop.Now - p.Start < p.Duration))
                : null;
        }
    }

    private static bool Same(Playing p, string dictionary, string name) =>
        string.Equals(p.Dictionary, dictionary, StringComparison.OrdinalIgnoreCase) && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase);

    private sealed class Playing
    {
        public readonly string Dictionary;
        public readonly string Name;
        public readonly long Start;
        public readonly int Duration;

        public Playing(string dictionary, string name, long start, int duration)
        {
            Dictionary = dictionary;
            Name = name;
            Start = start;
            Duration = duration;
        }
    }
}
