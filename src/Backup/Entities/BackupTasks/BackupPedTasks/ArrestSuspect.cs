using LSPD_First_Response.Mod.API;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Modules.PedStop;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;

/// <summary>
/// BackupTask <seealso cref="ArrestSuspect"/>.
/// </summary>
internal sealed class ArrestSuspect : BackupTask
{
    readonly int _api;

    /// <summary>
    /// Suspect Ped
    /// </summary>
    internal readonly Ped Suspect;

    /// <summary>
    /// Where should the suspect be cuffed?
    /// </summary>
    internal readonly ECuffsLocation CuffsLocation;

    /// <summary>
    /// Should the arrest be forced, even if suspect's vehicle is damaged/broken?
    /// </summary>
    internal readonly bool Force;


    #region Constructor

    /// <param name="suspect"></param>
    /// <param name="cuffsLocation"></param>
    internal ArrestSuspect(StoppedPed suspect, ECuffsLocation cuffsLocation)
    {
        Suspect = (Ped)suspect;
        CuffsLocation = cuffsLocation;

        _api = 0;

        TaskType = EBackupTask.ArrestSuspect;
        TaskOwnership = EBackupTaskOwnership.Ped;
    }

    /// <param name="suspect"></param>
    /// <param name="force"></param>
    internal ArrestSuspect(Ped suspect, bool force)
    {
        Suspect = suspect;
        Force = force;

        _api = 1;

        TaskType = EBackupTask.ArrestSuspect;
        TaskOwnership = EBackupTaskOwnership.Ped;
    }

    #endregion


    /// <inheritdoc/>
    private protected override void ProcessCore()
    {
        // Task control purposes
        if (!Suspect.IsAvailable())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        if (_api == 0)
        {
            PedStopController.AsStoppedPed(Suspect).Arrest(Ped, CuffsLocation == ECuffsLocation.Front);
        }
        else
        {
            PedStopController.ReleaseStoppedPed(Suspect, false);

            Functions.SetPedAsCop(Ped);
            Functions.StartPedArrestPed(Ped, Suspect, false);

            // Wait for Suspect to stop getting arrested, as we want to wait for Functions.SetPedAsCuffed()
            GameFiber.WaitWhile(() => Functions.IsPedGettingArrested(Suspect));

            // Animation wait at the end of arrest
            GameFiber.Wait(2000);

            // Remove cuffs
            if (this.BackupPed is PolicePed) (this.BackupPed as PolicePed)!.CleanUpAfterLSPDFRArrest();
        }

        if (!Ped.IsAvailable() || !Suspect.IsAvailable())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        SetStatus(EBackupTaskStatus.Success);
    }
}
