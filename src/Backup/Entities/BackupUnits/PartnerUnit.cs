using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PolicingRedefined.API;
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;
using PolicingRedefined.Backup.Modules.Dispatch;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;
using Rage;
using Timer = PolicingRedefined.Engine.Entities.Timer;

using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;

namespace PolicingRedefined.Backup.Entities.BackupUnits
{
    /// <summary>
    /// One shared unit holds the player's partners. Instance is replaced once it is no longer
    /// valid, so a dismissed unit is never reused.
    /// </summary>
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global",
        Justification = "Local players (peds other than Helper.MainPlayer) not implemented yet.")]
    internal sealed class PartnerUnit : BackupUnit
    {
        private const int MaxPartners = 25;

        internal static PartnerUnit Instance { get; private set; }
        internal static K9Partner K9Partner => Instance?._k9Partner;
        internal static bool IsActive => Instance is { IsValid: true };
        /// <summary>
        /// Counts every member, including the K9 partner: with 24 members one more fits, with 25
        /// none does. This is always true while inactive, because a new unit will be created.
        /// AddOrCreate does not check it.
        /// </summary>
        internal static bool CanAddPartner => !IsActive || Instance.Peds.Count + 1 <= MaxPartners;

        private K9Partner _k9Partner;

        private PartnerUnit()
        {
            Name = "PartnerUnit";
            Peds = new List<BackupPed>();
            FinalizeConstructor();
        }

        /// <summary>
        /// Creates a <see cref="PartnerUnit"/> instance if not already done automatically by the <see cref="PolicePed"/> constructor.
        /// </summary>
        /// <param name="ped">A ped with controls in game, e.g. <see cref="Helper.MainPlayer"/>.</param>
        /// <param name="division">The <see cref="PolicePed"/>'s division.</param>
        /// <param name="isSwat">If the <see cref="PolicePed"/> is a normal officer or member of the <see cref="ESwatDivision"/>s.</param>
        internal static void AddOrCreate(Ped ped, BackupVehicleDivision division, bool isSwat)
        {
            // A dismissed instance is replaced, not revived.
            if (!IsActive) Instance = new PartnerUnit();

            PolicePed policePed = new(ped, Instance, division, isSwat ? ECombatAIType.Swat : ECombatAIType.Patrol) {IsPartner = true};
            Instance.Peds.Add(policePed);
        }

        /// <summary>
        /// Creates a <see cref="PartnerUnit"/> instance if not already created.
        /// </summary>
        /// <param name="policePed">The (new) <see cref="PolicePed"/> partner.</param>
        internal static void AddOrCreate(PolicePed policePed)
        {
            // A ped that is already a partner is skipped so it is not listed twice.
            if (policePed.IsPartner) return;
            if (!IsActive) Instance = new PartnerUnit();

            policePed.CurrentUnit = Instance;
            policePed.IsPartner = true;
            Instance.Peds.Add(policePed);
        }

        /// <summary>
        /// Creates the <see cref="PartnerUnit"/> instance, and dismisses the former K9Partner, i.e. only one K9Partner is permitted.
        /// </summary>
        /// <param name="dog">The new K9 dog partner.</param>
        internal static void AddOrCreateK9(Ped dog)
        {
            // A K9 partner that is still available is kept and the new dog is ignored. Only a
            // partner that is set but unavailable gets cleared by DismissK9 below.
            if (K9Partner.IsAvailableSimple()) return; // Would require to dismiss and set everything anyway.
            if (!IsActive) Instance = new PartnerUnit();

            DismissK9();

            K9Partner k9Partner = new(dog, Instance);
            Instance._k9Partner = k9Partner;
            Instance.Peds.Add(k9Partner);
        }

        internal static void Dismiss(PolicePed policePed)
        {
            // Cleared before dismissing. The ped is removed from Peds only while the unit is
            // active.
            policePed.IsPartner = false;
            if (policePed.Entity.IsAvailable()) NativeFunctions.ResetLastVehicle(policePed.Entity);

            policePed.Dismiss();

            if (!IsActive) return;
            Instance.Peds.Remove(policePed);
        }

        internal static void DismissK9()
        {
            // Instance is non-null whenever K9Partner is, since K9Partner reads through it.
            if (K9Partner == null) return;
            Instance.Peds.Remove(K9Partner);
            K9Partner.Dismiss();
            Instance._k9Partner = null;
        }

        /// <summary>
        /// Both parameters are ignored. Each officer is released as a partner first, then the whole
        /// unit is dismissed instead of cruising.
        /// </summary>
        internal override void DismissAndCruise(bool _ = false, bool __ = false)
        {
            _k9Partner = null;

            for (int count = Peds.Count - 1; count >= 0; count--)
            {
                BackupPed backupPed = Peds[count];

                if (backupPed is PolicePed policePed)
                {
                    policePed.IsPartner = false;
                    if (backupPed.Entity.IsAvailable()) NativeFunctions.ResetLastVehicle(backupPed.Entity);
                }
            }

            Dismiss();
        }

        internal override void Dismiss(bool setPedsAsNonPersistent = true)
        {
            // Dropping the reference makes K9Partner report none after dismissal.
            _k9Partner = null;
            base.Dismiss(setPedsAsNonPersistent);
        }
    }
}
