namespace PolicingRedefined.Engine.Scripting;

/// <summary>
/// A script that <see cref="ScriptController"/> runs in its own fiber: <see cref="Process"/> once per frame until stopped, then <see cref="End"/>.
/// </summary>
internal abstract class BaseScript
{
    /// <summary>
    /// Whether the script has been stopped.
    /// </summary>
    internal bool IsStopped { get; set; }

    /// <summary>
    /// Called once per frame while the script runs.
    /// </summary>
    internal abstract void Process();

    /// <summary>
    /// Called once when the script is stopped.
    /// </summary>
    internal virtual void End()
    {
    }
}
