using LSPD_First_Response.Mod.API;

namespace PolicingRedefined.Engine.Hooking;

/// <summary>
/// Access to what lies behind LSPDFR's handles. The real plug-in reads LSPDFR's internals; here it answers through the LSPDFR API.
/// </summary>
internal static class LSPDFRHooking
{
    internal static void Initialize()
    {
        Logger.LogDebug("Initialized: LSPDFRHooking.");
    }

    internal static void Clear()
    {
    }

    /// <summary>
    /// The object behind an LSPDFR handle (e.g. a pursuit), for comparing whether two handles refer to the same thing.
    /// The public API hands out one handle object per pursuit/pull-over, so the handle itself is that object.
    /// </summary>
    internal static object GetLHandleObject(LHandle handle) => handle;
}
