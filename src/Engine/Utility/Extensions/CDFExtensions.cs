/*
 * Extension methods turn permit, license and document values into display strings, each wrapped in
 * a color token and closed with ~s~. Most labels are read from PRSettingsHolder.LSettings at call
 * time, while the document-status labels other than the fallback are fixed English words.
 */
using CommonDataFramework.Modules;
using CommonDataFramework.Modules.PedDatabase;
using LSPD_First_Response.Engine.Scripting.Entities;
using PolicingRedefined.Settings;

namespace PolicingRedefined.Engine.Utility.Extensions
{
	internal static class CDFExtensions
	{
		internal static string AsFormattedString(this WeaponPermit weaponPermit)
		{
			string s;

			// Only CCW and FFL permits get a named label; any other permit type falls to the
			// not-applicable text.
			switch (weaponPermit.PermitType)
			{
				case EWeaponPermitType.CCW:
					s = $"~b~{PRSettingsHolder.LSettings.DocumentCcwPermit}~s~";
					break;
				case EWeaponPermitType.FFL:
					s = $"~b~{PRSettingsHolder.LSettings.DocumentFflPermit}~s~";
					break;
				default:
					s = $"~b~{PRSettingsHolder.LSettings.NotApplicable}~s~";
					break;
			}

			return s;
		}

		internal static string AsFormattedString(this ELicenseState licenseState)
		{
			string s;

			switch (licenseState)
			{
				// None and Unlicensed share the yellow not-applicable text with the default, so
				// callers cannot tell them apart from the string.
				case ELicenseState.None:
					s = $"~y~{PRSettingsHolder.LSettings.NotApplicable}~s~";
					break;
				case ELicenseState.Unlicensed:
					s = $"~y~{PRSettingsHolder.LSettings.NotApplicable}~s~";
					break;
				case ELicenseState.Expired:
					s = $"~y~{PRSettingsHolder.LSettings.Expired}~s~";
					break;
				case ELicenseState.Valid:
					s = $"~g~{PRSettingsHolder.LSettings.Valid}~s~";
					break;
				case ELicenseState.Suspended:
					s = $"~r~{PRSettingsHolder.LSettings.Suspended}~s~";
					break;
				default:
					s = $"~y~{PRSettingsHolder.LSettings.NotApplicable}~s~";
					break;
			}

			return s;
		}

		internal static string AsFormattedString(this EDocumentStatus documentStatus)
		{
			string s;

			switch (documentStatus)
			{
				case EDocumentStatus.Revoked:
					s = $"~r~Revoked~s~";
					break;
				case EDocumentStatus.Expired:
					s = $"~y~Expired~s~";
					break;
				case EDocumentStatus.Valid:
					s = $"~g~Valid~s~";
					break;
				// Unlisted statuses are shown in blue, unlike the yellow fallback for license
				// states.
				default:
					s = $"~b~{PRSettingsHolder.LSettings.NotApplicable}~s~";
					break;
			}

			return s;
		}
	}
}
