// Stand-in for LSPDFR's API: the radio animations the player can play.
namespace LSPD_First_Response.Mod.Menus;

public enum EPoliceRadioAction
{
    Chest,
    Shoulder,
    Handheld,
}
