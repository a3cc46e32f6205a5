/*
 * Sets a relationship symmetrically, giving each group the same relationship toward the other:
 * first toward second, then second toward first.
 */
using Rage;
using System.Runtime.CompilerServices;

namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal static class RelationshipGroupExtensions
    {
        internal static void SetRelationshipBetween(this RelationshipGroup first, RelationshipGroup second, Relationship relationship)
        {
            first.SetRelationshipWith(second, relationship);
            second.SetRelationshipWith(first, relationship);
        }
    }
}
