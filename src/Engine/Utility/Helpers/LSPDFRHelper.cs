/*
 * Wrappers around LSPDFR pullover calls that keep TrafficStopController's participant list in step
 * with the pullover. Also holds small ped helpers and the arrest-interception test.
 */
using Rage;
using Rage.Native;
using LSPD_First_Response;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using Rage.Attributes;
using PolicingRedefined.Engine.UI;
using System.Collections.Generic;
using LSPD_First_Response.Engine.Scripting.Entities;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using RAGENativeUI.Elements;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Interaction.Assets;
using CommonDataFramework.Modules;
using CommonDataFramework.Modules.PedDatabase;
using PolicingRedefined.Backup;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using Functions = LSPD_First_Response.Mod.API.Functions;

namespace PolicingRedefined.Engine.Utility.Helpers
{
	internal static class LSPDFRHelper
	{
		internal static Gender GetPedGender(Ped ped)
		{
			// Any ped that is not male maps to Female.
			return ped.IsMale ? Gender.Male : Gender.Female;
		}

		internal static void RemoveAllPedsFromPullover(LHandle pullover, Ped[] peds, bool clearTasks)
		{
			RemoveAllPedsFromPulloverCore(pullover, peds, clearTasks);
		}

		internal static void RemoveAllPedsFromPullover(LHandle pullover, List<Ped> peds, bool clearTasks)
		{
			RemoveAllPedsFromPulloverCore(pullover, peds, clearTasks);
		}

		/// <summary>
		/// Both overloads share this body through IList. After each given ped is removed, the whole
		/// participant list is cleared, not just the peds passed in.
		/// </summary>
		private static void RemoveAllPedsFromPulloverCore(LHandle pullover, IList<Ped> peds, bool clearTasks)
		{
			foreach (var ped in peds)
				Functions.RemovePedFromPullover(pullover, ped, clearTasks);

			TrafficStopController.PulloverParticipants.Clear();
		}

		internal static void RemovePedFromPullover(LHandle pullover, Ped ped, bool clearTasks)
		{
			Functions.RemovePedFromPullover(pullover, ped, clearTasks);

			TrafficStopController.PulloverParticipants.Remove(ped);

			// Removing the last remaining participant also force-ends the current pullover.
			if (TrafficStopController.PulloverParticipants.Count == 0)
				Functions.ForceEndCurrentPullover();
		}

		// Determines whether the arrest should be intercepted or left to LSPDFR.
		// It is intercepted when the player or a backup ped is the arrester, a pursuit is
		// active, or the suspect has InterceptAnyArrest set on their runtime data.
		internal static bool ShouldInterceptPedArrest(Ped suspect, Ped officer)
		{
			// The checks short-circuit in order, so the suspect's runtime data is looked up only
			// when no earlier condition holds.
			return officer == Helper.MainPlayer ||
				BackupController.IsPedBackupPed(officer) ||
				 PursuitHelper.IsPursuitActive ||
				 PedRuntimeDataController.GetPedRuntimeData(suspect).InterceptAnyArrest;
		}
	}
}
