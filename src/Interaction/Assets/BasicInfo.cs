/*
 * Shows identity documents, permits and vehicle papers as in-game notifications, and runs
 * simulated dispatch checks on peds and vehicles. Ped details come from the record held by
 * PedRuntimeDataController, and vehicle details from VehicleRuntimeDataController. The ID and
 * license helpers first decide which document a ped hands over, from its license state and the
 * separate-identification setting, and DisplayAvailableIdentification then shows that choice. Each
 * dispatch check raises a request event, sets the shared IsAnyDispatchCheckRunning flag while the
 * radio request plays, clears it, shows the results and finally raises a completion event. ID and
 * license displays run on their own fibers, while dispatch checks pause the fiber that calls them.
 */
using System;
using System.Collections.Generic;

using CommonDataFramework.Modules;
using CommonDataFramework.Modules.PedDatabase;
using LSPD_First_Response.Engine.Scripting.Entities;
using Rage;

using PolicingRedefined.API;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Hooking;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Sound;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Assets.VehicleAttributes;
using PolicingRedefined.Settings;

namespace PolicingRedefined.Interaction.Assets {
    internal static class BasicInfo {
        /// <summary>
        /// True only during the request phase of a ped or vehicle dispatch check, and cleared
        /// before any result is shown. The early VIN-scratched return clears it as well, so no path
        /// leaves it set.
        /// </summary>
        internal static bool IsAnyDispatchCheckRunning;

        /// <summary>
        /// A successful GetMugshot yields one texture string, used as both the dictionary and the
        /// texture name. Otherwise the fixed fallback texture is used, the same one the permit and
        /// dispatch notifications show.
        /// </summary>
        internal static void GetIdTexture(PedRuntimeData runtimeData, out string txtDict, out string txtName) {
            if (!runtimeData.GetMugshot(true, out var mugshot)) {
                txtDict = "3dtextures";
                txtName = "mpgroundlogo_cops";
                return;
            }

            txtDict = mugshot.Texture;
            txtName = mugshot.Texture;
        }

        /// <summary>
        /// Starts a new GameFiber so the caller returns at once. The card shows name, gender, date
        /// of birth and address whatever the ped's license state is.
        /// </summary>
        internal static void DisplayPedId(Ped ped) {
            GameFiber.StartNew(() => {
                var runtimeData = PedRuntimeDataController.GetPedRuntimeData(ped);
                var record = runtimeData.Record;
                string name = record.FullName;
                // The "/" in a .NET custom format is the current culture's date separator, so 5
                // March 1990 becomes 03/05/1990 under en-US but may use dots or dashes elsewhere.
                string dob = record.Birthday.ToString("MM/dd/yyyy");
                string gender = record.Gender.ToString();

                GetIdTexture(runtimeData, out string txtDict, out string txtName);
                
                Game.DisplayNotification(txtDict, txtName, PRSettingsHolder.LSettings.DocumentIdentification,
                    "~o~" + PRSettingsHolder.LSettings.DocumentIDCard,
                    $"{PRSettingsHolder.LSettings.Name}: ~b~{name}~s~\n{PRSettingsHolder.LSettings.Gender}: ~b~{gender}~s~\n" +
                    $"{PRSettingsHolder.LSettings.DateOfBirth}: ~b~{dob}~s~\n{PRSettingsHolder.LSettings.Address}: ~b~{record.Address}~s~");
            });
        }
        /// <summary>
        /// A license counts as valid unless its state is None, Revoked or Suspended, so an Expired
        /// license passes this test. Passing a record the caller already holds avoids a second
        /// runtime-data lookup.
        /// </summary>
        internal static bool HasPedValidDriversLicense(Ped ped, PedData record = null) {
            record ??= PedRuntimeDataController.GetPedRuntimeData(ped).Record;

            var licenseState = record.DriversLicenseState;
            return !(licenseState == ELicenseState.None ||
                licenseState == ELicenseState.Revoked ||
                licenseState == ELicenseState.Suspended);
        }
        /// <summary>
        /// When the separate-identification setting is on, preferIdCard always yields ID, and
        /// otherwise the ped offers a valid license or nothing (null). Example: setting on,
        /// preferIdCard false and a Suspended license gives null. When the setting is off,
        /// preferIdCard is ignored, and a valid license wins with ID as the fallback.
        /// </summary>
        internal static EGivenIdentification? GetIdentificationType(Ped ped, bool preferIdCard) {
            bool hasValidLicense = HasPedValidDriversLicense(ped);
            if (PRSettingsHolder.ISettings.PedSeparateIdentification) {
                if (preferIdCard)
                    return EGivenIdentification.ID;
                return hasValidLicense ? EGivenIdentification.DriversLicense : (EGivenIdentification?)null;
            }

            return hasValidLicense ? EGivenIdentification.DriversLicense : EGivenIdentification.ID;
        }
        /// <summary>
        /// Maps the chosen document to the animation prop type. It returns null when the ped offers
        /// nothing, or for any enum value not handled by the switch.
        /// </summary>
        internal static GeneralAnimations.EGiveDocumentType? GetIdOrLicenseAnimPropType(Ped ped, bool preferIdCard) {
            EGivenIdentification? idType = GetIdentificationType(ped, preferIdCard);
            if (idType != null) {
                switch (idType.Value) {
                    case EGivenIdentification.ID:
                        return GeneralAnimations.EGiveDocumentType.Id;
                    case EGivenIdentification.DriversLicense:
                        return GeneralAnimations.EGiveDocumentType.License;
                }
            }

            return null;
        }
        /// <summary>
        /// Runs on its own fiber. It reuses the fetched record for the validity check, and an
        /// invalid license shows only the "no license" text. Because Expired counts as valid, an
        /// expired license is still displayed along with its expiration date.
        /// </summary>
        internal static void DisplayPedDriversLicense(Ped ped) {
            GameFiber.StartNew(() => {
                var runtimeData = PedRuntimeDataController.GetPedRuntimeData(ped);
                var record = runtimeData.Record;

                if (!HasPedValidDriversLicense(ped, record)) {
                    Game.DisplayNotification(PRSettingsHolder.LSettings.DocumentNoDriversLicense);
                    return;
                }

                string name = record.FullName;
                string dob = record.Birthday.ToString("MM/dd/yyyy");
                string gender = record.Gender.ToString();
                // The expiration text carries its own colour codes, so the template below inserts
                // it without adding any.
                string exp = $"~b~{record.DriversLicenseExpiration:MM/dd/yyyy}~s~";

                GetIdTexture(runtimeData, out string txtDict, out string txtName);

                Game.DisplayNotification(txtDict, txtName, PRSettingsHolder.LSettings.DocumentIdentification,
                    "~o~" + PRSettingsHolder.LSettings.DocumentDriversLicense,
                    $"{PRSettingsHolder.LSettings.Name}: ~b~{name}~s~\n{PRSettingsHolder.LSettings.Gender}: ~b~{gender}~s~\n" +
                    $"{PRSettingsHolder.LSettings.DateOfBirth}: ~b~{dob}~s~\n{PRSettingsHolder.LSettings.ExpirationDate}: {exp}\n" +
                    $"{PRSettingsHolder.LSettings.Address}: ~b~{record.Address}~s~");
            });
        }
        /// <summary>
        /// Shows whichever document GetIdentificationType picks and returns that choice, so callers
        /// can react to null, meaning nothing was shown. Both display methods start fibers, so this
        /// returns before the notification appears.
        /// </summary>
        internal static EGivenIdentification? DisplayAvailableIdentification(Ped ped, bool preferIdCard) {
            EGivenIdentification? idType = GetIdentificationType(ped, preferIdCard);
            if (idType != null) {
                switch (idType.Value) {
                    case EGivenIdentification.ID:
                        DisplayPedId(ped);
                        break;
                    case EGivenIdentification.DriversLicense:
                        DisplayPedDriversLicense(ped);
                        break;
                }
            }

            return idType;
        }

        /// <summary>
        /// A permit with status None shows the "no permit" text and never triggers the hand-over
        /// animation. Any other status shows the permit details, and only this weapon variant adds
        /// the permit-type line.
        /// </summary>
        internal static void DisplayWeaponPermit(PedData pedRecord, bool playAnim) {
            string msg;
            if (pedRecord.WeaponPermit.Status == EDocumentStatus.None)
                msg = PRSettingsHolder.LSettings.DocumentNoWeaponPermit;
            else msg = $"{PRSettingsHolder.LSettings.Name}: ~b~{pedRecord.FullName}~s~\n" +
                    $"{PRSettingsHolder.LSettings.Gender}: ~b~{pedRecord.Gender}~s~\n" +
                    $"{PRSettingsHolder.LSettings.DateOfBirth}: ~b~{pedRecord.Birthday:MM/dd/yyyy}~s~\n" +
                    $"{PRSettingsHolder.LSettings.ExpirationDate}: ~b~{pedRecord.WeaponPermit.ExpirationDate:MM/dd/yyyy}~s~\n" +
                    $"{PRSettingsHolder.LSettings.PermitType}: {pedRecord.WeaponPermit.AsFormattedString()}";

            // The animation is played on the record's Holder ped, and only when the caller asked
            // for it and a permit exists.
            if (playAnim && pedRecord.WeaponPermit.Status != EDocumentStatus.None) {
                GeneralAnimations.GiveValidIdentificationAnimation(pedRecord.Holder, true);
            }

            Game.DisplayNotification("3dtextures", "mpgroundlogo_cops", PRSettingsHolder.LSettings.DocumentPermit,
                "~o~" + PRSettingsHolder.LSettings.DocumentWeaponPermit, msg);
        }
        /// <summary>
        /// Follows the weapon-permit pattern: text for a missing permit, otherwise details and an
        /// optional animation on the Holder.
        /// </summary>
        internal static void DisplayHuntingPermit(PedData pedRecord, bool playAnim) {
            string msg;
            if (pedRecord.HuntingPermit.Status == EDocumentStatus.None)
                msg = PRSettingsHolder.LSettings.DocumentNoHuntingPermit;
            else msg = $"{PRSettingsHolder.LSettings.Name}: ~b~{pedRecord.FullName}~s~\n" +
                    $"{PRSettingsHolder.LSettings.Gender}: ~b~{pedRecord.Gender}~s~\n" +
                    $"{PRSettingsHolder.LSettings.DateOfBirth}: ~b~{pedRecord.Birthday:MM/dd/yyyy}~s~\n" +
                    $"{PRSettingsHolder.LSettings.ExpirationDate}: ~b~{pedRecord.HuntingPermit.ExpirationDate:MM/dd/yyyy}~s~";

            if (playAnim && pedRecord.HuntingPermit.Status != EDocumentStatus.None) {
                GeneralAnimations.GiveValidIdentificationAnimation(pedRecord.Holder, true);
            }

            Game.DisplayNotification("3dtextures", "mpgroundlogo_cops", PRSettingsHolder.LSettings.DocumentPermit,
                "~o~" + PRSettingsHolder.LSettings.HuntingPermitDocument, msg);
        }
        /// <summary>
        /// Same structure as the hunting permit, reading the fishing permit's status and expiration
        /// date.
        /// </summary>
        internal static void DisplayFishingPermit(PedData pedRecord, bool playAnim) {
            string msg;
            if (pedRecord.FishingPermit.Status == EDocumentStatus.None)
                msg = PRSettingsHolder.LSettings.DocumentNoFishingPermit;
            else msg = $"{PRSettingsHolder.LSettings.Name}: ~b~{pedRecord.FullName}~s~\n" +
                    $"{PRSettingsHolder.LSettings.Gender}: ~b~{pedRecord.Gender}~s~\n" +
                    $"{PRSettingsHolder.LSettings.DateOfBirth}: ~b~{pedRecord.Birthday:MM/dd/yyyy}~s~\n" +
                    $"{PRSettingsHolder.LSettings.ExpirationDate}: ~b~{pedRecord.FishingPermit.ExpirationDate:MM/dd/yyyy}~s~";

            if (playAnim && pedRecord.FishingPermit.Status != EDocumentStatus.None) {
                GeneralAnimations.GiveValidIdentificationAnimation(pedRecord.Holder, true);
            }

            Game.DisplayNotification("3dtextures", "mpgroundlogo_cops", PRSettingsHolder.LSettings.DocumentPermit,
                "~o~" + PRSettingsHolder.LSettings.DocumentFishingPermit, msg);
        }
        /// <summary>
        /// The order is fixed: request event, busy flag set, the radio request or a 4000 ms wait on
        /// the calling fiber, flag cleared, result notifications, then the completion event.
        /// Because of the wait, the caller is paused for several seconds.
        /// </summary>
        internal static void RunPedThroughDispatch(Ped ped, bool radioAnim, bool dispatchAudio) {
            EventsAPI.InvokeOnRequestPedCheckEvent(ped);
            IsAnyDispatchCheckRunning = true;
            var runtimeData = PedRuntimeDataController.GetPedRuntimeData(ped);
            var record = runtimeData.Record;

            string name = record.FullName;
            string dob = record.Birthday.ToString("MM/dd/yyyy");
            string gender = record.Gender.ToString();

            // The localized DispatchPedCheck template receives the yellow-wrapped name as {0} and
            // date of birth as {1}.
            string msg = string.Format(PRSettingsHolder.LSettings.DispatchPedCheck, "~y~" + name + "~s~",
                "~y~" + dob + "~s~");

            if (radioAnim) {
                GeneralAnimations.DispatchRequestAnimation(msg, 5000);
            } else {
                Game.DisplayNotification(msg);
                GameFiber.Wait(4000);
            }
            
            // The flag is cleared before the results are built, so the flag spans only the waiting
            // phase.
            IsAnyDispatchCheckRunning = false;

            var licenseState = record.DriversLicenseState;
            bool knownIsCop = record.RuntimeInfo.IsCop;
            string advisoryText = record.AdvisoryText;

            string sLicense = null;
            // Concatenating onto a null string yields just the formatted license state.
            sLicense += licenseState.AsFormattedString();

            string sWarrant;
            // Warrant status picks both the coloured text and the dispatch audio line. The audio
            // line is a single string of space-separated sound names.
            if (record.Wanted) {
                sWarrant = "~r~" + PRSettingsHolder.LSettings.ActiveWarrant + "~s~";
                if (dispatchAudio) DispatchAudio.PlayDispatchAudio("PR_SuspectHas PR_CrimeWarrantIssued PR_ProceedWithCaution");
            } else {
                sWarrant = "~g~" + PRSettingsHolder.LSettings.NoActiveWarrant + "~s~";
                if (dispatchAudio) DispatchAudio.PlayDispatchAudio("PR_SuspectIs PR_TenFour_07");
            }

            Game.DisplayNotification("3dtextures", "mpgroundlogo_cops", PRSettingsHolder.LSettings.Dispatch, "~y~" + PRSettingsHolder.LSettings.PedCheck,
                PRSettingsHolder.LSettings.Name + ": ~b~" + name + "~s~\n" + PRSettingsHolder.LSettings.Gender + ": ~b~" + gender + "~s~\n" +
                PRSettingsHolder.LSettings.DateOfBirth + ": ~b~" + dob + "~s~\n" + PRSettingsHolder.LSettings.Warrants + ": " + sWarrant + "\n" +
                PRSettingsHolder.LSettings.DocumentDriversLicense + ": " + sLicense);

            // Starts as null and grows by concatenation, with each permit entry ending in ~n~ (a
            // line break). If all three permits are None it stays null, and the Permits
            // notification is skipped.
            string sAdditionalInfo = null;

            if (record.WeaponPermit.Status != EDocumentStatus.None) {
                sAdditionalInfo += PRSettingsHolder.LSettings.Weapon + " (" + record.WeaponPermit.AsFormattedString() + "): ";
                sAdditionalInfo += record.WeaponPermit.Status.AsFormattedString() + "~n~";
            }

            if (record.HuntingPermit.Status != EDocumentStatus.None) {
                sAdditionalInfo += PRSettingsHolder.LSettings.Hunting + ": ";
                sAdditionalInfo += record.HuntingPermit.Status.AsFormattedString() + "~n~";
            }

            if (record.FishingPermit.Status != EDocumentStatus.None) {
                sAdditionalInfo += PRSettingsHolder.LSettings.Fishing + ": ";
                sAdditionalInfo += record.FishingPermit.Status.AsFormattedString() + "~n~";
            }

            if (!string.IsNullOrEmpty(sAdditionalInfo))
                Game.DisplayNotification("3dtextures", "mpgroundlogo_cops", PRSettingsHolder.LSettings.Dispatch, "~y~" + PRSettingsHolder.LSettings.Permits, sAdditionalInfo);

            // The cop note and the advisory each appear in a separate notification, and only when
            // present.
            if (knownIsCop)
                Game.DisplayNotification("3dtextures", "mpgroundlogo_cops", PRSettingsHolder.LSettings.Dispatch, "~y~" + PRSettingsHolder.LSettings.AdditionalInformation, PRSettingsHolder.LSettings.PedIsLspdCop);

            if (!string.IsNullOrEmpty(advisoryText))
                Game.DisplayNotification("3dtextures", "mpgroundlogo_cops", PRSettingsHolder.LSettings.Dispatch, "~y~" + PRSettingsHolder.LSettings.Advisory, advisoryText);

            // Raised only after every result notification has been queued.
            EventsAPI.InvokeOnPedRanThroughDispatchEvent(ped);
        }
        /// <summary>
        /// Registration text comes from the vehicle's runtime data, called with true. The dispatch
        /// check below calls it with false.
        /// </summary>
        internal static void DisplayVehicleRegistration(Vehicle vehicle) {
            Game.DisplayNotification("commonmenu", "shop_garage_icon_a", PRSettingsHolder.LSettings.DocumentVehicle,
                "~o~" + PRSettingsHolder.LSettings.DocumentRegistration, VehicleRuntimeDataController
                    .GetVehicleRuntimeData(vehicle).GetVehicleRegistrationAsString(true));
        }
        /// <summary>
        /// Insurance text comes from the vehicle's runtime data, shown with its own icon.
        /// </summary>
        internal static void DisplayVehicleInsurance(Vehicle vehicle) {
            Game.DisplayNotification("char_mp_mors_mutual", "char_mp_mors_mutual", PRSettingsHolder.LSettings.DocumentVehicle,
                "~o~" + PRSettingsHolder.LSettings.DocumentInsurance, VehicleRuntimeDataController
                    .GetVehicleRuntimeData(vehicle).GetVehicleInsuranceAsString(true));
        }
        /// <summary>
        /// A VIN check (useLicensePlate false) on a scratched VIN stops at once: it clears the flag
        /// and shows a message, raising neither event. Otherwise it mirrors the ped check: request
        /// event, busy flag, wait, then the flag list, optional audio and the completion event.
        /// </summary>
        internal static void RunVehicleThroughDispatch(Vehicle vehicle, bool useLicensePlate, bool radioAnim, bool dispatchAudio) {
            IsAnyDispatchCheckRunning = true;
            var runtimeData = VehicleRuntimeDataController.GetVehicleRuntimeData(vehicle);

            if (!useLicensePlate && runtimeData.Record.Vin.Status == CommonDataFramework.Modules.VehicleDatabase.EVinStatus.Scratched) {
                IsAnyDispatchCheckRunning = false;
                Game.DisplayNotification(PRSettingsHolder.LSettings.VinScratched);
                return;
            }

            EventsAPI.InvokeOnRequestVehicleCheckEvent(vehicle, !useLicensePlate);
            // Builds the yellow vehicle label. With make X and model Y it reads "~y~X Y~s~", and
            // without a make it is just the model.
            string vehicleNameForAnim = "~y~";
            if (NativeFunctions.TryGetMakeNameFromVehicleModel(vehicle, out string makeName))
                vehicleNameForAnim += (makeName + " ");
            vehicleNameForAnim += MemoryHooking.GetVehicleModelName(vehicle) + "~s~";
            // The localized plate word is lowercased to fit inside the sentence, while the VIN
            // word is used unchanged.
            string identification = useLicensePlate ? PRSettingsHolder.LSettings.LicensePlate.ToLower() : PRSettingsHolder.LSettings.Vin;
            string numberPlate = useLicensePlate ? vehicle.LicensePlate : runtimeData.Record.Vin.Number;

            // Template arguments: {0} the identification word, {1} the plate or VIN number, {2}
            // the vehicle label.
            string msg = string.Format(PRSettingsHolder.LSettings.DispatchVehicleCheck, identification, "~y~" + numberPlate+ "~s~", vehicleNameForAnim);

            if (radioAnim) {
                GeneralAnimations.DispatchRequestAnimation(msg, 5000);
            } else {
                Game.DisplayNotification(msg);
                GameFiber.Wait(4000);
            }

            IsAnyDispatchCheckRunning = false;

            // These booleans record which categories were found and feed only the dispatch audio,
            // separately from the visible flag list.
            bool knownIsStolen = false;
            bool knownIsSuspicious = false;
            bool knownTrafficViolation = false;
            bool knownOwnerIsWanted = false;

            var flags = new List<string>();
            var registration = runtimeData.Record.Registration;
            // A registered vehicle gets the stolen check, registration status flags, and checks of
            // the owner's warrant and license. Unlike HasPedValidDriversLicense, an Expired owner
            // license is flagged here.
            if (registration.Status != CommonDataFramework.Modules.EDocumentStatus.None) {
                if (vehicle.IsStolen) {
                    flags.Add("~r~" + PRSettingsHolder.LSettings.Stolen.ToUpper() + "~s~");
                    knownIsStolen = true;
                }

                switch (registration.Status) {
                    case CommonDataFramework.Modules.EDocumentStatus.Revoked:
                        flags.Add("~r~" + PRSettingsHolder.LSettings.FlagRevokedReg + "~s~");
                        knownTrafficViolation = true;
                        break;
                    case CommonDataFramework.Modules.EDocumentStatus.Expired:
                        flags.Add("~y~" + PRSettingsHolder.LSettings.FlagExpiredReg + "~s~");
                        knownTrafficViolation = true;
                        break;
                }

                var owner = runtimeData.Record.Owner;
                if (owner.Wanted) {
                    flags.Add("~r~" + PRSettingsHolder.LSettings.ActiveWarrant.ToUpper() + "~s~");
                    knownOwnerIsWanted = true;
                }

                switch (owner.DriversLicenseState) {
                    case ELicenseState.None:
                    case ELicenseState.Revoked:
                        flags.Add("~r~" + PRSettingsHolder.LSettings.FlagNoLicense + "~s~");
                        knownTrafficViolation = true;
                        break;
                    case ELicenseState.Suspended:
                        flags.Add("~r~" + PRSettingsHolder.LSettings.FlagSuspendedLicense + "~s~");
                        knownTrafficViolation = true;
                        break;
                    case ELicenseState.Expired:
                        flags.Add("~y~" + PRSettingsHolder.LSettings.FlagExpiredLicense + "~s~");
                        knownTrafficViolation = true;
                        break;
                }
            } else {
                // An unregistered vehicle skips all owner checks, shows stolen only on a VIN
                // check, and is always flagged as unregistered and suspicious.
                if (vehicle.IsStolen && !useLicensePlate) {
                    flags.Add("~r~" + PRSettingsHolder.LSettings.Stolen.ToUpper() + "~s~");
                    knownIsStolen = true;
                }

                flags.Add("~r~" + PRSettingsHolder.LSettings.FlagUnregistered + "~s~");
                knownIsSuspicious = true;
            }

            // Insurance is checked whether or not the vehicle is registered. None and Revoked
            // share one red flag, and Expired gets a yellow one.
            switch (runtimeData.Record.Insurance.Status) {
                case CommonDataFramework.Modules.EDocumentStatus.Revoked:
                case CommonDataFramework.Modules.EDocumentStatus.None:
                    flags.Add("~r~" + PRSettingsHolder.LSettings.FlagRevokedOrNoIns + "~s~");
                    knownTrafficViolation = true;
                    break;
                case CommonDataFramework.Modules.EDocumentStatus.Expired:
                    flags.Add("~y~" + PRSettingsHolder.LSettings.FlagExpiredIns + "~s~");
                    knownTrafficViolation = true;
                    break;
            }

            if (runtimeData.Record.HasAnyBOLOs) {
                flags.Add("~r~BOLO~s~");
                knownIsSuspicious = true;
            }

            // A plate check with plate repetition enabled speaks the plate before "is". Every
            // other check uses the generic "vehicle is" prefix.
            if (dispatchAudio) {
                string dispatchAudioPrefix = (useLicensePlate && PRSettingsHolder.ISettings.DispatchRepeatLicensePlate) ?
                    "PR_LicensePlate " + DispatchAudio.GetLicensePlateAudio(vehicle) + " PR_Is" : "PR_VehicleIs";
                string dispatchAudioFlags = GetDispatchAudioFlags(knownIsStolen, knownIsSuspicious,
                    knownTrafficViolation, knownOwnerIsWanted);
                DispatchAudio.PlayDispatchAudio(dispatchAudioPrefix + " " + dispatchAudioFlags);
            }

            Game.DisplayNotification("3dtextures", "mpgroundlogo_cops", PRSettingsHolder.LSettings.Dispatch,
                "~y~" + PRSettingsHolder.LSettings.VehicleCheck,
                runtimeData.GetVehicleRegistrationAsString(false));
            // Flags are joined with ", ". An empty list shows a green "not applicable" instead.
            Game.DisplayNotification(PRSettingsHolder.LSettings.Flags + ": " + (flags.Count != 0 ? flags.Join(", ") : "~g~" + PRSettingsHolder.LSettings.NotApplicable + "~s~"));

            EventsAPI.InvokeOnVehicleRanThroughDispatchEvent(vehicle, !useLicensePlate);
        }

        /// <summary>
        /// Builds the spoken result by joining the found categories with "PR_Uh". A stolen vehicle
        /// with a traffic violation gives "PR_CrimeStolenVehicle PR_Uh PR_CrimeTrafficViolation
        /// PR_ProceedWithCaution". A traffic violation alone gets no caution, and nothing found
        /// gives just the 10-4 sound.
        /// </summary>
        private static string GetDispatchAudioFlags(bool knownIsStolen, bool knownIsSuspicious,
            bool knownTrafficViolation, bool knownOwnerIsWanted) {
            var flags = new List<string>();
            bool needSecondOpinion = false;
            if (!knownIsStolen && !knownIsSuspicious && !knownTrafficViolation && !knownOwnerIsWanted) {
                flags.Add("PR_TenFour_07"); // 10-4
            } else {
                if (knownIsStolen) {
                    flags.Add("PR_CrimeStolenVehicle");
                    needSecondOpinion = true;
                }
                if (knownIsSuspicious) {
                    flags.Add("PR_CrimeSuspiciousVehicle");
                    needSecondOpinion = true;
                }
                if (knownTrafficViolation)
                    flags.Add("PR_CrimeTrafficViolation");
                if (knownOwnerIsWanted) {
                    flags.Add("PR_SuspectHas PR_CrimeWarrantIssued");
                    needSecondOpinion = true;
                }
            }

            string audio = flags.Join(" PR_Uh ");
            if (needSecondOpinion)
                audio += " PR_ProceedWithCaution";

            return audio;
        }
    }
}
