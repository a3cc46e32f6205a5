/*
 * Copies one ped record's identity, licence, legal-status and permit details onto another record
 * in place.
 */
using CommonDataFramework.Modules.PedDatabase;

namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal static class PedDataExtensions
    {
        /// <summary>
        /// The target object is kept and overwritten property by property. Permit objects are not
        /// replaced: only their status and expiration are copied into the target's existing
        /// permits, so those permits must not be null.
        /// </summary>
        internal static void CopyFrom(this PedData target, PedData source)
        {
            target.DriversLicenseExpiration = source.DriversLicenseExpiration;
            target.Address = source.Address;
            target.DriversLicenseState = source.DriversLicenseState;
            target.Firstname = source.Firstname;
            target.Lastname = source.Lastname;
            target.Birthday = source.Birthday;
            target.Citations = source.Citations;
            target.TimesStopped = source.TimesStopped;
            target.Gender = source.Gender;
            target.Wanted = source.Wanted;
            target.AdvisoryText = source.AdvisoryText;
            target.IsOnParole = source.IsOnParole;
            target.IsOnProbation = source.IsOnProbation;
            CopyFromPermit(target.HuntingPermit, source.HuntingPermit);
            CopyFromPermit(target.FishingPermit, source.FishingPermit);
            CopyFromPermit(target.WeaponPermit, source.WeaponPermit);
        }

        private static void CopyFromPermit(Permit targetPermit, Permit sourcePermit)
        {
            targetPermit.Status = sourcePermit.Status;
            targetPermit.ExpirationDate = sourcePermit.ExpirationDate;
        }
    }
}
