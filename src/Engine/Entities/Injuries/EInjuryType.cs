/*
 * Lists eight injury kinds, numbered from zero in order, so GunshotWound is the default value.
 */
using PolicingRedefined.Engine.Utility.Resources;

namespace PolicingRedefined.Engine.Entities.Injuries
{
    internal enum EInjuryType
    {
        GunshotWound,

        BrokenBone,

        FracturedBone,

        ArterialBleed,

        BluntForceTrauma,

        PunctureWound,

        CrushInjury,

        Drowning,
    }
}
