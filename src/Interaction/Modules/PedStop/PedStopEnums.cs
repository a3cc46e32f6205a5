/*
 * Declares, across two namespaces, enums for resistance actions, cuff placement, action tasks and
 * the reasons a task ended. The first three start with None at 0 as their default. EPRTaskEnded
 * instead defaults to SuspectDied.
 */
namespace PolicingRedefined.Interaction.Modules.Resistance
{
    public enum EResistanceAction
    {
        None,

        Flee,

        Attack,

        Uncooperative,
    }
}

namespace PolicingRedefined.Interaction.Modules.PedStop
{
    internal enum ECuffsLocation
    {
        None,

        Front,

        Rear
    }

    internal enum EActionTask
    {
        None,

        Move,

        Follow,

        SitDown,

        KneelDown,
    }

    internal enum EPRTaskEnded
    {
        SuspectDied,

        SuspectEnteredCombat,

        SuspectEnteredPursuit,

        SuspectBeingArrested,

        ClearAllTasks,

        PlayerAbort
    }
}
