using PolicingRedefined.Interaction.Assets.PedAttributes;

namespace PolicingRedefined.Interaction.Assets.PedAttributes
{
    /// <summary>
    /// The different mood states a ped can get into during compulsory tasks.
    /// </summary>
    public enum EPedMood
    {
        /// <summary>
        /// The implicit values are 0 to 4, and Sad is the default.
        /// </summary>
        Sad,

        Nervous,

        Mad,

        Neutral,

        Sovereign
    }

    /// <summary>
    /// Ordered by severity, from None = 0 to ShouldBeDead = 5.
    /// </summary>
    public enum EDrunkLevel
    {
        None,

        Tipsy,

        ModeratelyDrunk,

        VeryDrunk,

        Wasted,

        ShouldBeDead,
    }

    // * Values taken from https://www.drugs.com/cga/drug-class/
    /// <summary>
    /// A drug can be of multiple categories while also implementing other attributes! This enum defines the different drug categories. Goal for the categories is not to effect compulsory tasks, but the overall behaviour of a ped (while designing how a ped should react, which callout to spawn and so on.).
    /// If a person have drugs but resists thorughout the conversation and just comes undone per chance, you could e.g. spawn a lethal injection callout / a drug seiure callout.
    /// </summary>
    internal enum EDrugCategory
    {
        Opioid,

        Hallucinogen,

        Amphetamine,

        Antipsychotic
    }
}
