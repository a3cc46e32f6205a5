// Stand-in for RagePluginHook's Rage API: game fibers, real threads that take turns one at a time under the frame loop.
using System;
using System.Threading;
using Rage.StandIn;

namespace Rage;

public sealed class GameFiber
{
    [ThreadStatic] private static GameFiber _current;

    private readonly Action _start;
    private readonly SemaphoreSlim _turn = new(0);
    private Thread _thread;
    private bool _abortRequested;
    private bool _abortRaised;

    internal long WakeAt;
    internal bool Finished;
    internal bool MustRun => _abortRequested;

    private GameFiber(Action start, string name)
    {
        _start = start ?? throw new ArgumentNullException(nameof(start));
        Name = name ?? "GameFiber";
    }

    public string Name { get; set; }

    public bool IsAlive => !Finished && !_abortRequested;

    public static GameFiber CurrentFiber => _current;

    public static GameFiber StartNew(Action start, string name = null)
    {
        var fiber = new GameFiber(start, name);
        GameLoop.Add(fiber);
        return fiber;
    }

    public static GameFiber ExecuteNewWhile(Action action, Func<bool> condition, string name = null) =>
        StartNew(() => ExecuteWhile(new ThreadStart(action), condition), name);

    public static GameFiber ExecuteNewFor(Action action, int duration, string name = null) =>
        StartNew(() =>
        {
            long end = GameLoop.Now + duration;
            ExecuteWhile(new ThreadStart(action), () => GameLoop.Now < end);
        }, name);

    public static void ExecuteWhile(ThreadStart action, Func<bool> condition)
    {
        while (condition())
        {
            action();
            Yield();
        }
    }

    public static void Yield() => Pause(0);

    public static void Wait(int duration) => Pause(duration);

    public static void Sleep(int duration) => Pause(duration);

    public static bool WaitUntil(Func<bool> condition, int timeout = 0)
    {
        long start = GameLoop.Now;
        while (!condition())
        {
            if (timeout > 0 && GameLoop.Now - start >= timeout)
            {
                return false;
            }

            Yield();
        }

        return true;
    }

    public static bool WaitWhile(Func<bool> condition, int timeout = 0) =>
        WaitUntil(() => !condition(), timeout);

    // A fiber that aborts itself runs on to its next yield or wait, where the abort takes effect.
    public void Abort()
    {
        if (Finished)
        {
            return;
        }

        _abortRequested = true;
    }

    public override string ToString() => Name;

    // Gives the turn back to the frame loop and waits until the loop resumes this fiber
    // (or, outside any fiber, lets the loop run frames for that long).
    private static void Pause(int duration)
    {
        GameFiber fiber = _current;
        if (fiber == null)
        {
            GameLoop.PauseOutsideFiber(duration);
            return;
        }

        fiber.WakeAt = duration > 0 ? GameLoop.Now + duration : 0;
        GameLoop.HostTurn.Release();
        fiber._turn.Wait();
        fiber.RaiseAbortIfRequested();
    }

    // Called by the frame loop on the host thread: runs this fiber until it yields, waits or ends.
    internal void RunTurn()
    {
        if (_thread == null)
        {
            if (_abortRequested)
            {
                Finished = true;
                return;
            }

            _thread = new Thread(Body) { IsBackground = true, Name = Name };
            _thread.Start();
        }
        else
        {
            _turn.Release();
        }

        GameLoop.HostTurn.Wait();
    }

    private void Body()
    {
        _current = this;
        try
        {
            _start();
        }
        catch (ThreadAbortException)
        {
            Thread.ResetAbort();
        }
        catch (Exception e)
        {
            Console.WriteLine($"[fiber] {Name} crashed: {e.GetType().Name}: {e.Message}");
            Console.Error.WriteLine(e);
        }
        finally
        {
            Finished = true;
            _current = null;
            GameLoop.HostTurn.Release();
        }
    }

    private void RaiseAbortIfRequested()
    {
        if (_abortRequested)
        {
            RaiseAbort();
        }
    }

    private void RaiseAbort()
    {
        if (_abortRaised)
        {
            return;
        }

        _abortRaised = true;
        Thread.CurrentThread.Abort();
    }
}
