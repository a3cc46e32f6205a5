// Stand-in for RagePluginHook's Rage API: the host-facing frame loop and input state (not in real Rage).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Rage.StandIn;

public static class GameLoop
{
    private static readonly Stopwatch Clock = Stopwatch.StartNew();
    private static readonly List<GameFiber> Fibers = new();
    private static readonly HashSet<Keys> KeysDown = new();
    private static readonly HashSet<Keys> KeysPressed = new();
    private static readonly HashSet<Keys> KeysToRelease = new();
    private static readonly HashSet<ControllerButtons> ButtonsDown = new();
    private static readonly HashSet<ControllerButtons> ButtonsPressed = new();
    private static readonly HashSet<ControllerButtons> ButtonsToRelease = new();
    private static readonly HashSet<GameControl> ControlsDown = new();
    private static long _offset;
    private static long _lastFrameRealMs;
    private static long _lastFrameTime;
    private static readonly object FrameLock = new();
    private static bool _inFrame;

    internal static readonly SemaphoreSlim HostTurn = new(0);

    /// <summary>Console commands registered by <see cref="Game.AddConsoleCommands"/>, by name.</summary>
    public static readonly Dictionary<string, MethodInfo> ConsoleCommands = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Milliseconds of real time between two frames; <see cref="RunFrame"/> paces itself to it.</summary>
    public static int FrameMs { get; set; } = 16;

    /// <summary>When set, each frame moves the game clock on by <see cref="FrameMs"/> instead of sleeping for it.</summary>
    public static bool FastClock { get; set; }

    /// <summary>Raised on the host thread at the start of every frame, before the fibers run.</summary>
    public static event Action FrameStarted;

    /// <summary>Game time in milliseconds: the real clock plus what <see cref="Skip"/> and the fast clock added.</summary>
    public static long Now => Clock.ElapsedMilliseconds + Interlocked.Read(ref _offset);

    internal static float FrameTime { get; private set; }
    internal static uint FrameCount { get; private set; }
    internal static bool LastInputWasKeyboard { get; private set; } = true;

    public static int LiveFiberCount
    {
        get
        {
            lock (Fibers)
            {
                return Fibers.FindAll(f => f.IsAlive).Count;
            }
        }
    }

    internal static void Add(GameFiber fiber)
    {
        lock (Fibers)
        {
            Fibers.Add(fiber);
        }
    }

    /// <summary>Advances one frame: raises the frame events, then lets every live fiber run until it yields, one at a time, in start order.</summary>
    public static void RunFrame()
    {
        if (GameFiber.CurrentFiber != null || (_inFrame && Monitor.IsEntered(FrameLock)))
        {
            throw new InvalidOperationException("RunFrame is called by the host, outside fibers and frames.");
        }

        lock (FrameLock)
        {
            Pace();
            _inFrame = true;
            try
            {
                RunFiberTurns();
            }
            finally
            {
                _inFrame = false;
                EndInputFrame();
            }
        }
    }

    private static void RunFiberTurns()
    {
        long now = Now;
        FrameTime = (now - _lastFrameTime) / 1000f;
        _lastFrameTime = now;
        FrameCount++;
        try
        {
            FrameStarted?.Invoke();
        }
        catch (Exception e)
        {
            Console.WriteLine($"[frame] handler crashed: {e.GetType().Name}: {e.Message}");
        }

        // A fiber started during the frame gets its first turn in the next frame, as in the game (so a key
        // pressed this frame is not seen again by the fiber that its handler starts).
        int started;
        lock (Fibers)
        {
            started = Fibers.Count;
        }

        for (int i = 0; ; i++)
        {
            GameFiber fiber;
            lock (Fibers)
            {
                if (i >= started)
                {
                    break;
                }

                fiber = Fibers[i];
            }

            if (!fiber.Finished && (fiber.MustRun || Now >= fiber.WakeAt))
            {
                fiber.RunTurn();
            }
        }

        lock (Fibers)
        {
            Fibers.RemoveAll(f => f.Finished);
        }
    }

    public static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            RunFrame();
        }
    }

    /// <summary>Runs frames until <paramref name="milliseconds"/> of game time have passed.</summary>
    public static void RunFor(int milliseconds)
    {
        long end = Now + milliseconds;
        do
        {
            RunFrame();
        }
        while (Now < end);
    }

    /// <summary>Runs frames until the condition holds (checked after each frame) or <paramref name="maxFrames"/> frames ran; returns whether it held.</summary>
    public static bool RunUntil(Func<bool> condition, int maxFrames)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            RunFrame();
            if (condition())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>Moves the game clock forward at once (waiting fibers whose time came run at the next frame).</summary>
    public static void Skip(int milliseconds) => Interlocked.Add(ref _offset, milliseconds);

    public static void SetKey(Keys key, bool down)
    {
        LastInputWasKeyboard = true;
        if (down && KeysDown.Add(key))
        {
            KeysPressed.Add(key);
        }
        else if (!down)
        {
            KeysDown.Remove(key);
        }
    }

    /// <summary>Key down for the next frame, then up.</summary>
    public static void PressKey(Keys key)
    {
        SetKey(key, true);
        KeysToRelease.Add(key);
    }

    public static void SetButton(ControllerButtons button, bool down)
    {
        LastInputWasKeyboard = false;
        if (down && ButtonsDown.Add(button))
        {
            ButtonsPressed.Add(button);
        }
        else if (!down)
        {
            ButtonsDown.Remove(button);
        }
    }

    /// <summary>Button down for the next frame, then up.</summary>
    public static void PressButton(ControllerButtons button)
    {
        SetButton(button, true);
        ButtonsToRelease.Add(button);
    }

    public static void SetControl(GameControl control, bool down)
    {
        if (down)
        {
            ControlsDown.Add(control);
        }
        else
        {
            ControlsDown.Remove(control);
        }
    }

    /// <summary>Releases every key, button and control.</summary>
    public static void ResetInput()
    {
        KeysDown.Clear();
        KeysPressed.Clear();
        KeysToRelease.Clear();
        ButtonsDown.Clear();
        ButtonsPressed.Clear();
        ButtonsToRelease.Clear();
        ControlsDown.Clear();
    }

    internal static bool IsKeyPressed(Keys key) => KeysPressed.Contains(key);
    internal static bool IsKeyHeld(Keys key) => KeysDown.Contains(key);
    internal static bool IsButtonPressed(ControllerButtons button) => ButtonsPressed.Contains(button);
    internal static bool IsButtonHeld(ControllerButtons button) => ButtonsDown.Contains(button);
    internal static bool IsControlHeld(GameControl control) => ControlsDown.Contains(control);

    // GameFiber.Yield/Wait called outside any fiber: the calling thread runs the frames itself,
    // unless a frame is running (on it or on another thread): then it just sleeps.
    internal static void PauseOutsideFiber(int duration)
    {
        if (_inFrame || !Monitor.TryEnter(FrameLock))
        {
            Thread.Sleep(Math.Max(duration, FrameMs));
            return;
        }

        try
        {
            if (duration > 0)
            {
                RunFor(duration);
            }
            else
            {
                RunFrame();
            }
        }
        finally
        {
            Monitor.Exit(FrameLock);
        }
    }

    private static void Pace()
    {
        long real = Clock.ElapsedMilliseconds;
        if (FastClock)
        {
            Skip(FrameMs);
        }
        else if (_lastFrameRealMs > 0 && real - _lastFrameRealMs < FrameMs)
        {
            Thread.Sleep((int)(FrameMs - (real - _lastFrameRealMs)));
        }

        _lastFrameRealMs = Clock.ElapsedMilliseconds;
    }

    private static void EndInputFrame()
    {
        KeysPressed.Clear();
        ButtonsPressed.Clear();
        foreach (Keys key in KeysToRelease)
        {
            KeysDown.Remove(key);
        }

        foreach (ControllerButtons button in ButtonsToRelease)
        {
            ButtonsDown.Remove(button);
        }

        KeysToRelease.Clear();
        ButtonsToRelease.Clear();
    }
}
