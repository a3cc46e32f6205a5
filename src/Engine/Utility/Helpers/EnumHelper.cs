/*
 * Enum utilities built on Enum.GetValues. One picks a random member outside an exclusion list; the
 * other splits a combined value into the non-zero members it contains as flags.
 */
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;
using Rage.Native;
using RAGENativeUI.Elements;
using System;
using System.Linq;

namespace PolicingRedefined.Engine.Utility.Helpers
{
	internal static class EnumHelper
	{
		internal static T Random<T>(params T[] ignoredValues) where T : Enum
		{
			Array values = ToArray<T>();

			return values
				.Cast<object>()
				.Select((_, i) => (T)values.GetValue(i))
				.Where(value => !ignoredValues.Contains(value))
				.ToArray()
				.Random();
		}

		internal static T[] GetFlags<T>(T input, bool includeZeroFlag = false) where T : Enum
		{
			// The (int)(object) casts unbox, so they only work for int-backed enums. A zero input
			// returns either nothing or one default (zero) element. Otherwise every non-zero
			// member contained in input is returned, combined members included: with A=1, B=2 and
			// AB=3, an input of 3 gives A, B and AB.
			if (Equals((int)(object)input, 0))
				return includeZeroFlag ? new T[1] : Array.Empty<T>();

			return ToArray<T>()
				.Where(v => !Equals((int)(object)v, 0) && input.HasFlag(v))
				.ToArray();
		}

		internal static T[] ToArray<T>() where T : Enum => (T[])Enum.GetValues(typeof(T));
	}
}
