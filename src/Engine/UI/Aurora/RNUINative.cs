/*
 * Reaches non-public drawing and text routines inside RAGENativeUI through reflection and exposes
 * them as plain static calls. All four delegates are bound during type initialization, by the
 * field initializers and the static constructor. If a target cannot be found, initialization
 * throws, so the first use of any member fails with a type initialization error.
 */
#region Usings

using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using RAGENativeUI;

#endregion

namespace PolicingRedefined.Engine.UI.Aurora;

/// <summary>
/// <para>
///     RNUI contains natives for drawing. We also need this, to do so the same way as RNUI.<br />
///     This fixes any issue that comes with drawing inconsistency.
/// </para>
/// </summary>
internal static class RNUINative
{
	private const BindingFlags HkPrivateFlags = BindingFlags.NonPublic | BindingFlags.Static;
	private const BindingFlags HkPublicFlags = BindingFlags.Public | BindingFlags.Static;

	/// <summary>
	/// Bound to UIMenu's private static DrawSprite; the delegate signature must match its
	/// parameters exactly or CreateDelegate throws.
	/// </summary>
	private static readonly DrawSpriteDelegate HkDrawSprite =
		(DrawSpriteDelegate)Delegate.CreateDelegate(typeof(DrawSpriteDelegate), typeof(UIMenu).GetMethod("DrawSprite", HkPrivateFlags));

	private static readonly DrawRectDelegate HkDrawRect =
		(DrawRectDelegate)Delegate.CreateDelegate(typeof(DrawRectDelegate), typeof(UIMenu).GetMethod("DrawRect", HkPrivateFlags));

	private static readonly TxtGetLineCountDelegate HkTxtGetLineCount;
	private static readonly TxtDisplayDelegate HkTxtDisplay;

	private delegate void DrawSpriteDelegate(string txd, string texName, float x, float y, float w, float h, Color c);
	private delegate void DrawRectDelegate(float x, float y, float w, float h, Color c);
	private delegate int TxtGetLineCountDelegate(string text, in TextStyle style, float x, float y);
	private delegate void TxtDisplayDelegate(string text, in TextStyle style, float x, float y);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void DrawSprite(string txd, string texName, float x, float y, float w, float h, Color c)
	{
		HkDrawSprite(txd, texName, x, y, w, h, c);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void DrawRect(float x, float y, float w, float h, Color c)
	{
		HkDrawRect(x, y, w, h, c);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static int TxtGetLineCount(string text, in TextStyle style, float x, float y)
	{
		return HkTxtGetLineCount(text, in style, x, y);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void TxtDisplay(string text, in TextStyle style, float x, float y)
	{
		HkTxtDisplay(text, in style, x, y);
	}

	static RNUINative()
	{
		Type rnui = typeof(UIMenu);
		// Looked up by simple name across every type in the RAGENativeUI assembly, and the first
		// match is used.
		Type tcType = rnui.Assembly.GetTypes().FirstOrDefault(t => t.Name == "TextCommands");

		if (tcType is null)
		{
			NotifyFailed("TextCommands");
		}
		
		MethodInfo[] methods = tcType!.GetMethods(HkPublicFlags);

		MethodInfo? glcMethod = null;
		MethodInfo? dMethod = null;

		Type byRefTextStyleType = typeof(TextStyle).MakeByRefType();

		foreach (MethodInfo m in methods)
		{
			switch (m.Name)
			{
				case "GetLineCount":
				{
					ParameterInfo[] p = m.GetParameters();

					// Only overloads whose second parameter is a TextStyle passed by reference
					// match the delegates, which take the style with in.
					if (p.Length < 2 || p[1].ParameterType != byRefTextStyleType)
					{
						// Not the one we need
						continue;
					}

					glcMethod = m;
					// A break here leaves only the switch; the break after the switch then ends
					// the loop once both methods have been found.
					if (dMethod is not null)
					{
						break;
					}

					continue;
				}
				case "Display":
				{
					ParameterInfo[] p = m.GetParameters();

					if (p.Length < 2 || p[1].ParameterType != byRefTextStyleType)
					{
						// Not the one we need
						continue;
					}

					dMethod = m;
					if (glcMethod is not null)
					{
						break;
					}

					continue;
				}
				default:
					// Continue skips the loop-ending break, so scanning goes on to the next
					// method.
					continue;
			}

			break;
		}

		if (glcMethod is null)
		{
			NotifyFailed("TextCommands.GetLineCount");
		}

		if (dMethod is null)
		{
			NotifyFailed("TextCommands.Display");
		}

		// Reached only when both lookups succeeded, since each failed lookup throws first.
		HkTxtGetLineCount = (TxtGetLineCountDelegate)Delegate.CreateDelegate(typeof(TxtGetLineCountDelegate), glcMethod!);
		HkTxtDisplay = (TxtDisplayDelegate)Delegate.CreateDelegate(typeof(TxtDisplayDelegate), dMethod!);
	}

	private static void NotifyFailed(string type)
	{
		// Throws rather than returning, so code after a failed lookup never runs.
		throw new NullReferenceException($"Could not find '{type}'. Make sure you have RNUI installed, else report it to the developers.");
	}
}
