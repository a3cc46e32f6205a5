/*
 * Holds a ped's resistance state: the chances read from settings, a randomly drawn resistance
 * action and the action now running. Arrest handling stops the running action and draws again.
 */
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Interaction.Modules.Resistance;
using PolicingRedefined.Settings;

namespace PolicingRedefined.Interaction.Assets.PedAttributes
{
    internal sealed class ResistanceData
    {
        internal int Chance;
        internal int SurrenderChance;
        internal int AmountUncooperative;
        internal bool ShouldWalkAwayBeforeResisting;
        internal bool IsIgnoringOfficer;
        internal bool HasSurrendered;
        internal bool KeepResistanceAction;
        internal EResistanceAction ResistanceAction;
        internal ResistanceAction ExecutingAction;
        internal ResistanceData()
        {
            Chance = PRSettingsHolder.ISettings.PedResistanceChance;
            SurrenderChance = PRSettingsHolder.ISettings.PedSurrenderChance;
            // Next(2) returns 0 or 1, so this is an even draw.
            ShouldWalkAwayBeforeResisting = Helper.Rndm.Next(2) > 0;
            ResistanceAction = ResistanceController.ResistanceActions.Next();
        }
        internal bool IsExecuting
        {
            get
            {
                // Reads the field once so both checks see the same object.
                var action = ExecutingAction;
                return action != null && action.IsExecuting;
            }
        }
        internal void StopCurrentAction()
        {
            ExecutingAction?.Stop();
            ExecutingAction = null;
        }
        internal void HandlePedHasBeenArrested()
        {
            StopCurrentAction();
            // Rolls against Chance: a pass draws a fresh action and a fail sets None. The
            // uncooperative count restarts at zero.
            ResistanceAction = Helper.GetRandomChance(Chance) ? ResistanceController.ResistanceActions.Next() : EResistanceAction.None;
            AmountUncooperative = 0;
        }
    }
}
