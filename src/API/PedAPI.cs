using PolicingRedefined.Engine;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Interaction.Modules.Resistance;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Backup;
using PolicingRedefined.Engine.Utility;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine.Tasks;

namespace PolicingRedefined.API
{
    /// <summary>
    /// Provides APIs related to peds in the game world.
    /// </summary>
    public static class PedAPI
    {
        /// <summary>
        /// Gets the mood of the specified ped.
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static EPedMood GetPedMood(Ped ped)
        {
            return PedRuntimeDataController.GetPedRuntimeData(ped).PedMood;
        }

        /// <summary>
        /// Indicates whether the ped is drunk.
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static bool IsPedDrunk(Ped ped)
        {
            return PedRuntimeDataController.GetPedRuntimeData(ped).IsDrunk;
        }

        /// <summary>
        /// Gets the amount of booze the ped has in their system.
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static float GetPedBAC(Ped ped)
        {
            return PedRuntimeDataController.GetPedRuntimeData(ped).AlcoholIntoxicationInBAC;
        }

        /// <summary>
        /// Indicates whether the ped is on drugs.
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static bool IsPedHigh(Ped ped)
        {
            return PedRuntimeDataController.GetPedRuntimeData(ped).IsHigh;
        }

        /// <summary>
        /// The drugs the ped is on.
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static EDrugType GetDrugsPedIsOn(Ped ped)
        {
            return PedRuntimeDataController.GetPedRuntimeData(ped).HighDrugType;
        }

        /// <summary>
        /// Indicates whether the ped is currently stopped.    
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static bool IsPedStopped(Ped ped)
        {
            return PedStopController.IsPedStopped(ped);
        }

        /// <summary>
        /// Stops a ped.   
        /// </summary>
        /// <param name="ped"></param>
        public static void SetPedAsStopped(Ped ped)
        {
            // A ped that is not available is ignored silently, and no stop is created.
            if (!ped.IsAvailable()) return;
            PedStopController.StopPed(ped, true);
        }

        /// <summary>
        /// Sets the ped as arrested.
        /// </summary>
        /// <param name="ped"></param>
        public static void SetPedAsArrested(Ped ped, bool frontCuffs = false)
        {
            if (!ped.IsAvailable()) return;

            // Null means the ped is not stopped yet. In that case a stop is created first, because
            // the arrest runs on the StoppedPed.
            StoppedPed stoppedPed = PedStopController.AsStoppedPed(ped);

            if (stoppedPed == null)
            {
                // This stop was just created, so there is no earlier arrest to check for.
                stoppedPed = PedStopController.StopPed(ped, true);
                stoppedPed.ArrestViaAPI(frontCuffs);
            }
            else
            {
                // An already arrested ped is left alone, so the arrest is never applied twice.
                if (stoppedPed.IsArrested) return;
                stoppedPed.ArrestViaAPI(frontCuffs);
            }
        }

        /// <summary>
        /// Checks if the ped is arrested.
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static bool IsPedArrested(Ped ped)
        {
            return PedStopController.IsPedArrested(ped);
        }

        /// <summary>
        /// Sets the mood of the ped.
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="mood"></param>
        public static void SetPedMood(Ped ped, EPedMood mood)
        {
            PedRuntimeDataController.GetPedRuntimeData(ped).PedMood = mood;
        }

        /// <summary>
        /// Sets the ped as drunk.    
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="drunkLevel"></param>
        public static void SetPedDrunk(Ped ped, EDrunkLevel drunkLevel, bool setWalkstyle = true)
        {
            // An int cast to EDrunkLevel outside the defined members is dropped without error
            // rather than passed on.
            if (!Enum.IsDefined(typeof(EDrunkLevel), drunkLevel)) return;
            Drunk.SetPedDrunk(ped, drunkLevel, setWalkstyle);
        }

        /// <summary>
        /// Sets the ped as drunk.
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="amountInBac"></param>
        /// <param name="setWalkstyle"></param>
        public static void SetPedDrunk(Ped ped, float amountInBac, bool setWalkstyle = true)
        {
            // Unlike the EDrunkLevel overload, the BAC value gets no range check here.
            Drunk.SetPedDrunk(ped, amountInBac, setWalkstyle);
        }   

        /// <summary>
        /// Sets the ped as high.    
        /// </summary>
        /// <param name="ped"></param>
        public static void SetPedHigh(Ped ped)
        {
            DrugIntoxication.SetPedHigh(ped);
        }

        /// <summary>
        /// Sets the ped as high on a specific drug.
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="drugType"></param>
        public static void SetPedHigh(Ped ped, EDrugType drugType)
        {
            DrugIntoxication.SetPedHigh(ped, drugType);
        }

        /// <summary>
        /// Indicates whether the ped has been patted down.
        /// </summary>     
        /// <param name="ped"></param>
        /// <returns></returns>
        public static bool GetPedHasBeenPatDown(Ped ped)
        {
            return PedRuntimeDataController.GetPedRuntimeData(ped).HasBeenPatDown;
        }

        /// <summary>
        /// Indicates whether a ped is actively resisting.
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static bool IsPedResistingRightNow(Ped ped)
        {
            return ResistanceController.IsPedResisting(ped, false);
        }

        /// <summary>
        /// Gets the chance of a ped resisting.
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static int GetPedResistanceChance(Ped ped)
        {
            return PedRuntimeDataController.GetPedRuntimeData(ped).ResistanceData.Chance;
        }

        /// <summary>
        /// Sets the chance of a ped resisting.
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="chance"></param>
        public static void SetPedResistanceChance(Ped ped, int chance)
        {
            PedRuntimeDataController.GetPedRuntimeData(ped).SetResistanceChance(chance);
        }

        /// <summary>
        /// Gets the resistance action of a ped.
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static EResistanceAction GetPedResistanceAction(Ped ped)
        {
            return PedRuntimeDataController.GetPedRuntimeData(ped).ResistanceData.ResistanceAction;
        }

        /// <summary>
        /// Sets the resistance action of a ped.
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="resistanceAction"></param>
        /// <returns></returns>
        public static bool SetPedResistanceAction(Ped ped, EResistanceAction resistanceAction)
        {
            return PedRuntimeDataController.GetPedRuntimeData(ped).SetResistanceAction(resistanceAction);
        }

        /// <summary>
        /// Sets the action and the keep-action flag in one call. This avoids a separate
        /// SetKeepResistanceAction call.
        /// </summary>
        public static bool SetPedResistanceAction(Ped ped, EResistanceAction resistanceAction, bool keepResistanceAction)
        {
            return PedRuntimeDataController.GetPedRuntimeData(ped).SetResistanceAction(resistanceAction, keepResistanceAction);
        }

        /// <summary>
        /// Gets whether a ped should walk away before resisting.
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static bool GetShouldWalkAwayBeforeResisting(Ped ped)
        {
            return PedRuntimeDataController.GetPedRuntimeData(ped).ResistanceData.ShouldWalkAwayBeforeResisting;
        }

        /// <summary>
        /// Sets whether a ped should walk away before resisting.       
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="walkAwayFirst"></param>
        public static void SetShouldWalkAwayBeforeResisting(Ped ped, bool walkAwayFirst)
        {
            PedRuntimeDataController.GetPedRuntimeData(ped).SetShouldWalkAwayBeforeResisting(walkAwayFirst);
        }

        /// <summary>
        /// Gets whether the ped should continue double-down on their resistance action.    
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static bool GetKeepResistanceAction(Ped ped)
        {
            return PedRuntimeDataController.GetPedRuntimeData(ped).ResistanceData.KeepResistanceAction;
        }

        /// <summary>
        /// Sets whether the ped should continue double-down on their resistance action.       
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="keepResistanceAction"></param>
        public static void SetKeepResistanceAction(Ped ped, bool keepResistanceAction)
        {
            PedRuntimeDataController.GetPedRuntimeData(ped).SetKeepResistanceAction(keepResistanceAction);
        }

        /// <summary>
        /// Gets the chance of a ped surrendering.
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static int GetPedSurrenderChance(Ped ped)
        {
            return PedRuntimeDataController.GetPedRuntimeData(ped).ResistanceData.SurrenderChance;
        }

        /// <summary>
        /// Sets the chance of a ped surrendering.
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="chance"></param>
        public static void SetPedSurrenderChance(Ped ped, int chance)
        {
            PedRuntimeDataController.GetPedRuntimeData(ped).SetSurrenderChance(chance);
        }

        /// <summary>
        /// If ped should be excluded from custom, rolling TakedownChance.
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static bool GetIsPedExcludedFromCustomPursuitAttributes(Ped ped)
        {
            return PursuitHelper.IsPedExcludedFromCustomAttributes(ped);
        }

        /// <summary>
        /// Sets if ped should be excluded from custom, rolling TakedownChance.     
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="value"></param>
        public static void SetIsPedExcludedFromCustomPursuitAttributes(Ped ped, bool value)
        {
            // Clearing the flag only removes the ped. Setting it checks membership first, so a ped
            // is added at most once.
            if (!value)
            {
                PursuitHelper.ExcludedPedsFromCustomAttributes.Remove(ped);
                return;
            }

            if (PursuitHelper.IsPedExcludedFromCustomAttributes(ped))
                return;

            PursuitHelper.ExcludedPedsFromCustomAttributes.Add(ped);
        }

        /// <summary>
        /// Assigns a citation to a ped.
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="citation"></param>
        public static void GiveCitationToPed(Ped ped, Citation citation)
        {
            // A citation issued to a different ped is dropped silently. The citation must not be
            // null, since its Ped is read here.
            if (ped != citation.Ped)
                return;

            PedRuntimeDataController.GetPedRuntimeData(ped).Citations.Add(citation);
        }

        /// <summary>
        /// Gives a custom firearm to the ped and registers the item as a
        /// search item.
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="firearmItem"></param>
        /// <param name="ammoCount"></param>
        /// <param name="equipNow"></param>
        public static void GiveFirearmToPed(Ped ped, FirearmItem firearmItem, short ammoCount, bool equipNow)
        {
            // The game weapon is given first. The item is then registered, so a pat-down or search
            // can report it.
            ped.Inventory.GiveNewWeapon((WeaponAsset)firearmItem.WeaponModelHash, ammoCount, equipNow);
            PedRuntimeDataController.GetPedRuntimeData(ped).AddPedSearchItem(firearmItem);
        }

        /// <summary>
        /// Removes the firearm from the ped and unregisters the search item.
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="firearmItem"></param>
        public static void RemoveFirearmFromPed(Ped ped, FirearmItem firearmItem)
        {
            // Removal goes straight to PedPatDownItems. GetPedSearchItems copies from the same
            // list.
            ped.Inventory.Weapons.Remove((WeaponHash)firearmItem.WeaponModelHash);
            PedRuntimeDataController.GetPedRuntimeData(ped).PedPatDownItems.Remove(firearmItem);
        }

        /// <summary>
        /// Gives a custom weapon to the ped and registers the item as a
        /// search item.
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="weaponItem"></param>
        /// <param name="ammoCount"></param>
        /// <param name="equipNow"></param>
        public static void GiveWeaponToPed(Ped ped, WeaponItem weaponItem, short ammoCount, bool equipNow)
        {
            ped.Inventory.GiveNewWeapon((WeaponAsset)weaponItem.WeaponModelHash, ammoCount, equipNow);
            PedRuntimeDataController.GetPedRuntimeData(ped).AddPedSearchItem(weaponItem);
        }

        /// <summary>
        /// Removes the weapon from the ped and unregisters the search item.
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="weaponItem"></param>
        public static void RemoveWeaponFromPed(Ped ped, WeaponItem weaponItem)
        {
            ped.Inventory.Weapons.Remove((WeaponHash)weaponItem.WeaponModelHash);
            PedRuntimeDataController.GetPedRuntimeData(ped).PedPatDownItems.Remove(weaponItem);
        }

        /// <summary>
        /// Gets the cause of death for the given ped.
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="requiresAutopsy"></param>
        /// <returns></returns>
        public static string GetPedCauseOfDeath(Ped ped, out bool requiresAutopsy)
        {
            // The cause and the autopsy flag come from the same runtime data, so they always
            // describe the same record.
            PedRuntimeData runtimeData = PedRuntimeDataController.GetPedRuntimeData(ped);

            requiresAutopsy = runtimeData.CauseOfDeathRequiresAutopsy;
            return runtimeData.CauseOfDeath;
        }

        /// <summary>
        /// Sets the cause of death for the given ped. Whether it requires an autopsy can also be set.
        /// </summary>
        /// <param name="ped"></param>   
        /// <param name="cause"></param>
        /// <param name="requiresAutopsy"></param>
        public static void SetPedCauseOfDeath(Ped ped, string cause, bool requiresAutopsy = false)
        {
            PedRuntimeData runtimeData = PedRuntimeDataController.GetPedRuntimeData(ped);

            runtimeData.CauseOfDeath = cause;
            runtimeData.CauseOfDeathRequiresAutopsy = requiresAutopsy;
        }

        /// <summary>
        /// Sets whether any arrest of the ped should be intercepted.
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="intercept"></param>
        public static void SetInterceptPedAnyArrest(Ped ped, bool intercept)
        {
            // Only the flag is stored here. It takes effect wherever InterceptAnyArrest is read.
            PedRuntimeData runtimeData = PedRuntimeDataController.GetPedRuntimeData(ped);
            runtimeData.InterceptAnyArrest = intercept;
        }

        /// <summary>
        /// Determines if the specified ped can be ran through Dispatch.
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static bool CanRunPedThroughDispatch(Ped ped)
        {
            // Only one dispatch check may run at a time. Exists is tested before the player
            // comparison and the identification lookup, so a deleted ped stops the chain early.
            return !BasicInfo.IsAnyDispatchCheckRunning &&
                ped.Exists() &&
                ped != Helper.MainPlayer &&
                Functions.HasPedBeenIdentified(ped);
        }

        /// <summary>
        /// Runs the specified ped through Dispatch.
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="radioAnim"></param>
        /// <param name="dispatchAudio"></param>
        public static void RunPedThroughDispatch(Ped ped, bool radioAnim, bool dispatchAudio)
        {
            // Runs on its own GameFiber so the caller is not blocked by the radio animation or
            // audio.
            GameFiber.StartNew(() =>
            {
                try
                {    
                    // Checked again inside the fiber, because another check may have started
                    // between the call and the fiber running.
                    if (!CanRunPedThroughDispatch(ped))
                        return;

                    BasicInfo.RunPedThroughDispatch(ped, radioAnim, dispatchAudio);
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    Logger.LogException(e, "PedAPI.cs: RunPedThroughDispatch");
                }
            }, "PedAPI.RunPedThroughDispatch");
        }

        /// <summary>
        /// Indicates that the ped is a backup ped and belongs to Policing Redefined.
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static bool IsPedBackupPed(Ped ped)
        {
            return BackupController.IsPedBackupPed(ped);
        }

        /// <summary>
        /// Indicates that the ped in question is currently being grabbed.
        /// </summary>
        /// <param name="ped"></param>
        /// <returns></returns>
        public static bool IsPedGrabbed(Ped ped)
        {
            // The null check comes first so the grab task lookup never receives null. Existence is
            // not checked.
            return ped != null && PedGrabTask.IsPedInGrabTask(ped);
        }
    }
}
