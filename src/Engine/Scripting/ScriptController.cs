/*
 * Runs each started script in its own game fiber, which calls Process once per tick until the
 * script is flagged stopped. Stop sets that flag, aborts the fiber unless Stop runs on it, then
 * calls End; the flag check means Stop calls End at most once per script. StopAll stops each entry
 * and empties the list, while a Process that throws stops its own script and removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using PolicingRedefined.Engine.Utility.Extensions;

using Rage;

namespace PolicingRedefined.Engine.Scripting;

/// <summary>
/// Starts and stops the <see cref="BaseScript"/>s, each in its own fiber.
/// </summary>
internal static class ScriptController
{
    private static readonly List<RunningScript> RunningScripts = new();

    /// <summary>
    /// Starts a script of the given type, or returns the one of that type that already runs.
    /// </summary>
    internal static T Start<T>() where T : BaseScript, new()
    {
        // Scripts flagged as stopped are skipped, so only a live instance of the type is returned.
        T running = RunningScripts.Select(r => r.Script).OfType<T>().FirstOrDefault(s => !s.IsStopped);
        if (running != null)
        {
            Logger.LogWarn($"{nameof(ScriptController)}: {typeof(T).Name} is already running.");
            return running;
        }

        T script = new();
        RunningScript entry = new(script);
        // The entry is listed before its fiber starts, and Fiber is set only after StartNew
        // returns, so Stop checks Fiber for null.
        RunningScripts.Add(entry);
        entry.Fiber = GameFiber.StartNew(() => Run(entry), $"{nameof(ScriptController)}: {typeof(T).Name}");

        Logger.LogDebug($"{nameof(ScriptController)}: Started {typeof(T).Name}.");
        return script;
    }

    /// <summary>
    /// Stops every running script and calls their <see cref="BaseScript.End"/>.
    /// </summary>
    internal static void StopAll()
    {
        foreach (RunningScript entry in RunningScripts.ToList())
        {
            Stop(entry);
        }

        RunningScripts.Clear();
    }

    private static void Run(RunningScript entry)
    {
        try
        {
            while (!entry.Script.IsStopped)
            {
                // Yielding first lets Process run at most once per tick; the flag is checked again
                // because Stop may have set it while this fiber waited.
                GameFiber.Yield();
                if (entry.Script.IsStopped) break;
                entry.Script.Process();
            }
        }
        catch (ThreadAbortException)
        {
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, $"{nameof(ScriptController)}.cs: {entry.Script.GetType().Name}.{nameof(BaseScript.Process)}");
            // Runs End without aborting, as this code runs on the script's own fiber.
            Stop(entry, false);
            RunningScripts.Remove(entry);
        }
    }

    private static void Stop(RunningScript entry, bool abortFiber = true)
    {
        if (entry.Script.IsStopped) return;
        entry.Script.IsStopped = true;

        if (abortFiber && entry.Fiber != null && GameFiber.CurrentFiber != entry.Fiber)
            entry.Fiber.AbortSafe();

        try
        {
            entry.Script.End();
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, $"{nameof(ScriptController)}.cs: {entry.Script.GetType().Name}.{nameof(BaseScript.End)}");
        }

        Logger.LogDebug($"{nameof(ScriptController)}: Stopped {entry.Script.GetType().Name}.");
    }

    private sealed class RunningScript(BaseScript script)
    {
        internal readonly BaseScript Script = script;
        internal GameFiber Fiber;
    }
}
