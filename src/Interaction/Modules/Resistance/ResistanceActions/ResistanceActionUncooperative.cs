/*
 * Decides whether an uncooperative suspect escalates to another resistance action. Some calls only
 * show a notification; the others store a random action other than Uncooperative in
 * ResistanceData.
 */
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Interaction.Modules.PedStop;
using Rage;

namespace PolicingRedefined.Interaction.Modules.Resistance.ResistanceActions;

internal sealed class ResistanceActionUncooperative : ResistanceAction
{
    internal ResistanceActionUncooperative(Ped suspect, Ped officer) : base(suspect, officer)
    {
    }

    internal override EResistanceAction GetEnum()
    {
        return EResistanceAction.Uncooperative;
    }

    /// <summary>
    /// Clears the surrendered flag, then runs Action directly in the caller.
    /// </summary>
    internal void ExecuteWithoutFiber()
    {
        ResistanceData.HasSurrendered = false;

        Action();
    }

    private protected override void Action(bool skipIgnorance = false)
    {
        bool isArrested = PedStopController.IsPedArrested(Suspect);

        // The count is post-incremented, so the old value is compared and arrested or kept-action
        // suspects are not counted. With a minimum of 2, counts 0 and 1 return early, and the
        // third call may escalate.
        if (isArrested ||
            ResistanceData.KeepResistanceAction ||
            ResistanceData.AmountUncooperative++ < ResistanceController.DefaultMinUncooperativeAmount ||
            Helper.GetRandomChance(ResistanceData.Chance) is false)
        {
            DisplayResistingNotification(SuspectRuntimeData.ResistanceData.AmountUncooperative > ResistanceController.DefaultMinUncooperativeAmount && isArrested is false);

            return;
        }

        EResistanceAction nextAction = ResistanceController.ResistanceActions.Next();

        // Redraws so an escalation never picks Uncooperative again.
        while (nextAction == EResistanceAction.Uncooperative)
        {
            nextAction = ResistanceController.ResistanceActions.Next();
        }

        ResistanceData.ResistanceAction = nextAction;

        Logger.LogDebug($"ResistanceController: Suspect '{Suspect.Model.Name}': {GetEnum()} -> {nextAction}.");
    }
}
