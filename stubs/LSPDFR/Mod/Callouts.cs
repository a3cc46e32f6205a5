// Stand-in for LSPDFR's API: the callout namespace (the plug-in imports it but writes no callouts).
namespace LSPD_First_Response.Mod.Callouts;

public abstract class Callout
{
}
