/*
 * Packs a Color's red, green and blue into one ARGB int with alpha forced to 0xFF, ignoring the
 * color's own alpha.
 */
using PolicingRedefined.Engine.Utility;
using Rage;
using System.Drawing;
using System.Windows.Forms;

namespace PolicingRedefined.Engine.Utility.Extensions
{
	internal static class ColorExtensions
	{
		internal static int Raw(this Color color)
		{
			return (-16777216 | color.R << 16 | color.G << 8 | color.B) & -1;
		}
	}
}
