/*
 * Routes a selected backup ped to the submenu for its kind and builds that menu's title. Create
 * makes one shared instance of each submenu kind and subscribes each one to
 * BackupController.OnBackupPedRemoved. Select reads those static instances through null-forgiving
 * access, so Create must run before any Select call. The title joins a localized role word with
 * the ped's last name from the common ped database.
 */
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;
using PolicingRedefined.Backup.Modules.Manager.PedSubmenus;
using PolicingRedefined.Settings;

namespace PolicingRedefined.Backup.Modules.Manager;
internal sealed class BackupPedSubmenu : BackupPedSubmenu<BackupPed>
{
    internal static BackupPedSubmenu? BaseInstance { get; private set; }
    internal static PolicePedSubmenu? PoliceInstance { get; private set; }
    internal static FirePedSubmenu? FireInstance { get; private set; }
    internal static MedicPedSubmenu? MedicInstance { get; private set; }
    internal static PartnerPolicePedSubmenu? PartnerPoliceInstance { get; private set; }
    internal static PartnerK9Submenu? PartnerK9Instance { get; private set; }

    // Creates instance for all BackupPedSubmenu related classes
    internal static void Create()
    {
        BaseInstance = new BackupPedSubmenu();
        BackupController.OnBackupPedRemoved += BaseInstance.OnBackupPedRemoved;

        PoliceInstance = new PolicePedSubmenu();
        BackupController.OnBackupPedRemoved += PoliceInstance.OnBackupPedRemoved;

        FireInstance = new FirePedSubmenu();
        BackupController.OnBackupPedRemoved += FireInstance.OnBackupPedRemoved;

        MedicInstance = new MedicPedSubmenu();
        BackupController.OnBackupPedRemoved += MedicInstance.OnBackupPedRemoved;

        PartnerPoliceInstance = new PartnerPolicePedSubmenu();
        BackupController.OnBackupPedRemoved += PartnerPoliceInstance.OnBackupPedRemoved;

        PartnerK9Instance = new PartnerK9Submenu();
        BackupController.OnBackupPedRemoved += PartnerK9Instance.OnBackupPedRemoved;
    }

    internal static void Select(BackupPed backupPed)
    {
        // Only human entities are looked up. For any other entity the last name is empty, so a
        // title like the officer one ends in a trailing space after the role word.
        string lastName = backupPed.Entity.IsHuman ? CommonDataFramework.Modules.PedDatabase.PedDataController.GetPedData(backupPed.Entity).Lastname : "";

        // Try and group stuff together, also gets rid of one unsighly nested if nightmare
        switch (backupPed)
        {
            case PolicePed policePed:
                string officerTitle = $"{PRSettingsHolder.LSettings.Officer} {lastName}";
                // Partner officers get the same officer title but open their own partner submenu
                // instead of the regular police one.
                if (policePed.IsPartner)
                {
                    PartnerPoliceInstance!.Open(policePed, officerTitle);
                    return;
                }

                PoliceInstance!.Open(policePed, officerTitle);
                break;
            case FirePed firePed:
                FireInstance!.Open(firePed, $"{PRSettingsHolder.LSettings.FireFighter} {lastName}");
                break;
            case MedicPed medicPed:
                MedicInstance!.Open(medicPed, $"{PRSettingsHolder.LSettings.Medic} {lastName}");
                break;
            case K9Partner k9Partner:
                // The K9 title is the role word alone, with no last name.
                PartnerK9Instance!.Open(k9Partner, PRSettingsHolder.LSettings.K9);
                break;

            // Fall back
            default:
                BaseInstance!.Open(backupPed, lastName);
                break;
        }
    }
}
