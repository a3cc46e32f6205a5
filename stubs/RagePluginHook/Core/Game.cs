// Stand-in for RagePluginHook's Rage API: the game (clock, input, on-screen text, console, local player).
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Rage.StandIn;

namespace Rage;

public static class Game
{
    private static uint _lastNotification;

    public static uint GameTime => (uint)GameLoop.Now;

    /// <summary>Seconds between the last two frames.</summary>
    public static float FrameTime => GameLoop.FrameTime;

    public static uint FrameCount => GameLoop.FrameCount;

    public static bool IsPaused { get; set; }

    public static bool IsScreenFadedOut { get; private set; }

    public static Player LocalPlayer => Player.Local;

    public static bool IsKeyDown(Keys key) => GameLoop.IsKeyPressed(key);

    public static bool IsKeyDownRightNow(Keys key) => GameLoop.IsKeyHeld(key);

    public static bool IsControllerButtonDown(ControllerButtons button) => GameLoop.IsButtonPressed(button);

    public static bool IsControllerButtonDownRightNow(ControllerButtons button) => GameLoop.IsButtonHeld(button);

    /// <summary>
    /// The index argument is ignored; RagePluginHook passes it to the game as the control group.
    /// </summary>
    public static bool IsControlPressed(int index, GameControl control) => GameLoop.IsControlHeld(control);

    /// <summary>
    /// Prints instead of showing a feed notification; the returned handle is only a count starting
    /// at 1.
    /// </summary>
    public static uint DisplayNotification(string text)
    {
        Print("notification", text);
        return ++_lastNotification;
    }

    public static uint DisplayNotification(string textureDictionary, string textureName, string title, string subtitle, string text)
    {
        Print("notification", $"{title} | {subtitle} | {text}");
        return ++_lastNotification;
    }

    public static void DisplayHelp(string text) => Print("help", text);

    /// <summary>
    /// Durations here and in DisplaySubtitle are ignored.
    /// </summary>
    public static void DisplayHelp(string text, int duration) => Print("help", text);

    public static void DisplayHelp(string text, bool keepDisplaying) => Print("help", text);

    public static void HideHelp() => Print("help", "(hidden)");

    public static void DisplaySubtitle(string text) => Print("subtitle", text);

    public static void DisplaySubtitle(string text, int duration) => Print("subtitle", text);

    /// <summary>
    /// Sets IsScreenFadedOut at once, not after the fade; waitForCompletion still waits the
    /// duration.
    /// </summary>
    public static void FadeScreenOut(int duration, bool waitForCompletion = false)
    {
        IsScreenFadedOut = true;
        if (waitForCompletion)
        {
            GameFiber.Wait(duration);
        }
    }

    public static void FadeScreenIn(int duration, bool waitForCompletion = false)
    {
        IsScreenFadedOut = false;
        if (waitForCompletion)
        {
            GameFiber.Wait(duration);
        }
    }

    /// <summary>GTA's "joaat" hash of the lower-case string.</summary>
    public static uint GetHashKey(string name)
    {
        uint hash = 0;
        foreach (byte b in Encoding.UTF8.GetBytes((name ?? string.Empty).ToLowerInvariant()))
        {
            hash += b;
            hash += hash << 10;
            hash ^= hash >> 6;
        }

        hash += hash << 3;
        hash ^= hash >> 11;
        hash += hash << 15;
        return hash;
    }

    public static void SetRelationshipBetweenRelationshipGroups(RelationshipGroup from, RelationshipGroup to, Relationship relationship) =>
        from.SetRelationshipWith(to, relationship);

    /// <summary>Registers the calling assembly's static methods marked with <see cref="Attributes.ConsoleCommandAttribute"/>.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void AddConsoleCommands()
    {
        foreach (Type type in Assembly.GetCallingAssembly().GetTypes())
        {
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var attribute = method.GetCustomAttribute<Attributes.ConsoleCommandAttribute>();
                if (attribute != null)
                {
                    GameLoop.ConsoleCommands[attribute.Name ?? method.Name] = method;
                }
            }
        }
    }

    private static void Print(string tag, string text) => global::System.Console.WriteLine($"[{tag}] {text}");

    public static class Console
    {
        public static void Print(string text) => Game.Print("console", text);
    }
}
