// Stand-in for LSPDFR's API: the events LSPDFR raises, raised here when the stand-in's state changes.
using Rage;

namespace LSPD_First_Response.Mod.API;

public static class Events
{
    public static event LHandleEventHandler OnPulloverStarted;
    public static event LHandleEventHandler OnPulloverOfficerApproachDriver;
    public static event PulloverEndedEventHandler OnPulloverEnded;
    public static event LHandleEventHandler OnPursuitStarted;
    public static event LHandleEventHandler OnPursuitEnded;
    public static event PedArrestedEventHandler OnPedArrested;
    public static event PedEventHandler OnPedStopped;

    /// <summary>
    /// These events fire only when code calls the Raise methods; LSPDFR fires them from its
    /// pull-over, pursuit and arrest handling.
    /// </summary>
    internal static void RaisePulloverStarted(LHandle handle) => OnPulloverStarted?.Invoke(handle);
    internal static void RaisePulloverOfficerApproachDriver(LHandle handle) => OnPulloverOfficerApproachDriver?.Invoke(handle);
    internal static void RaisePulloverEnded(LHandle handle, bool normalEnding) => OnPulloverEnded?.Invoke(handle, normalEnding);
    internal static void RaisePursuitStarted(LHandle handle) => OnPursuitStarted?.Invoke(handle);
    internal static void RaisePursuitEnded(LHandle handle) => OnPursuitEnded?.Invoke(handle);
    internal static void RaisePedArrested(Ped suspect, Ped officer) => OnPedArrested?.Invoke(suspect, officer);
    internal static void RaisePedStopped(Ped ped) => OnPedStopped?.Invoke(ped);
}
