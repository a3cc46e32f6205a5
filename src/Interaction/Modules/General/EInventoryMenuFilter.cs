/*
 * Inventory menu filters; All is 0, so an unset filter reads as All.
 */
namespace PolicingRedefined.Interaction.Modules.General
{
    internal enum EInventoryMenuFilter
    {
        All,

        Weapons,

        Drugs,

        Misc
    }
}
