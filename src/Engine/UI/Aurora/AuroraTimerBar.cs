/*
 * Wraps a blue bar timer bar so callers set its fill through Percentage and can pass the wrapper
 * anywhere a BarTimerBar is expected through the implicit conversion.
 */
#region Usings

using System.Drawing;
using RAGENativeUI.Elements;

#endregion

namespace PolicingRedefined.Engine.UI.Aurora;

internal sealed class AuroraTimerBar
{
	internal BarTimerBar TimerBar { get; private set; }

	internal AuroraTimerBar(string label)
	{
		TimerBar = new BarTimerBar(label)
		{
			ForegroundColor = Color.FromArgb(255, 52, 119, 255),
			BackgroundColor = Color.FromArgb(255, 26, 59, 105)
		};
	}

	internal float Percentage
	{
		get => TimerBar.Percentage;
		set => TimerBar.Percentage = value;
	}

	public static implicit operator BarTimerBar(AuroraTimerBar auroraTimerBar)
	{
		return auroraTimerBar.TimerBar;
	}
}
