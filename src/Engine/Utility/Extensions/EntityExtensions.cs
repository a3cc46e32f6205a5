/*
 * Geometry and placement helpers for game entities. The facing and in-front tests take the dot
 * product of a forward vector with a normalized direction, and a larger threshold means a narrower
 * cone. A position setter drops a point onto the ground whenever a ground height is found.
 */
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;
using System.Windows.Forms;

namespace PolicingRedefined.Engine.Utility.Extensions
{
	internal static class EntityExtensions
	{
		/// <summary>
		/// The dot product of two unit vectors is the cosine of the angle between them, so 0.7
		/// accepts targets within about 46 degrees of forward.
		/// </summary>
		private const float FacingThreshold = 0.7f;
		private const float InfrontOfThreshold = 0.3f; // dot >= 0.3 means within ~73 degrees of forward

		internal static bool IsFacing(this Entity entity, Entity target, float facingThreshold = FacingThreshold)
		{
			Vector3 toTarget = (target.Position - entity.Position).ToNormalized();
			float dot = Vector3.Dot(entity.ForwardVector, toTarget);
			return dot >= facingThreshold;
		}
		internal static bool IsFacing(this Entity entity, Vector3 position, float facingThreshold = FacingThreshold)
		{
			Vector3 toTarget = (position - entity.Position).ToNormalized();
			float dot = Vector3.Dot(entity.ForwardVector, toTarget);
			return dot >= facingThreshold;
		}

		internal static bool IsInfrontOf(this Entity entity, Entity target, float threshold = InfrontOfThreshold)
		{
			Vector3 fromTarget = (entity.Position - target.Position).ToNormalized();
			return Vector3.Dot(fromTarget, entity.ForwardVector) >= threshold;
		}

		internal static void SetPositionWithSnap(this Entity entity, Vector3 position)
		{
			// GetGroundZ returns a nullable height. When it has a value, X and Y are kept and only
			// Z is replaced; otherwise the given position is used unchanged.
			entity.Position = World.GetGroundZ(position, false, true) is float groundZ ? new Vector3(position.X, position.Y, groundZ) : position;
		}

		internal static bool Check(this IHandleable handleable)
		{
			return handleable.Exists();
		}
	}
}
