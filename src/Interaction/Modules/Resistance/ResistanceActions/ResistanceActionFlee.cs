/*
 * Makes a resisting suspect flee from the officer. Unless skipIgnorance is set, the action goes on
 * only if TrySuspectIgnoringOfficer succeeds. The suspect is then taken out of menus and
 * controllers, made persistent, and started in or added to a pursuit.
 */
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using Rage;

namespace PolicingRedefined.Interaction.Modules.Resistance.ResistanceActions;

internal sealed class ResistanceActionFlee : ResistanceAction
{
    internal ResistanceActionFlee(Ped suspect, Ped officer) : base(suspect, officer)
    {
    }

    internal override EResistanceAction GetEnum()
    {
        return EResistanceAction.Flee;
    }

    private protected override void Action(bool skipIgnorance = false)
    {
        if (!skipIgnorance && !TrySuspectIgnoringOfficer())
        {
            return;
        }

        HandleSuspectInMenus();
        HandleSuspectInControllers();

        Suspect.SetPersistent(true, true);

        // Make suspect flee.
        LHandle pursuit = PursuitHelper.StartOrAddToPursuit(false, true, Suspect);

        // A non-player officer is joined to the same pursuit handle.
        if (!Officer.IsPlayer)
        {
            Functions.AddCopToPursuit(pursuit, Officer);
        }
    }
}
