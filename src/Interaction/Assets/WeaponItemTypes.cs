/*
 * Declares a contract for items tied to a weapon model by string id and hash, plus a two-state
 * firearm condition defaulting to Normal.
 */
using PolicingRedefined.Interaction.Assets;

namespace PolicingRedefined.Interaction.Assets
{
    internal interface IWeaponize
    {
        string WeaponModelId { get; }

        uint WeaponModelHash { get; }
    }

    public enum EFirearmState
    {
        Normal,

        ScratchedSN
    }
}
