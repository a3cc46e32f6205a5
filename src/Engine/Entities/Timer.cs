using Rage;

namespace PolicingRedefined.Engine.Entities;

/// <summary>
///     Measures game time since its start or last reset.
/// </summary>
internal sealed class Timer
{
    private uint _start;
    private bool _hasStarted;

    /// <summary>
    ///     Creates a timer. A started timer counts from now; one created with <paramref name="start"/> false
    ///     starts on its first <see cref="Ago"/> check, e.g. to time how long a condition has held.
    /// </summary>
    internal Timer(bool start = true)
    {
        if (start)
        {
            Reset();
        }
    }

    internal bool HasStarted() => _hasStarted;

    /// <summary>
    ///     Restarts the timer from now.
    /// </summary>
    internal void Reset()
    {
        _start = Game.GameTime;
        _hasStarted = true;
    }

    /// <summary>
    ///     Whether at least <paramref name="ms"/> have passed since the start or last reset. When they have, the timer
    ///     restarts, so that repeated checks come true once every interval.
    /// </summary>
    internal bool Ago(int ms)
    {
        if (!_hasStarted)
        {
            Reset();
            return false;
        }

        if (Game.GameTime - _start < ms)
        {
            return false;
        }

        Reset();
        return true;
    }
}
