/*
 * Keeps a list of the Prop wrappers that are alive and can delete them all at once.
 */
using System.Collections.Generic;
using System.Linq;

namespace PolicingRedefined.Engine.Entities;

internal static class PropHandler
{
    internal static readonly List<Prop> ActiveProps = new();

    internal static void RegisterProp(Prop prop)
    {
        ActiveProps.Add(prop);
        Logger.LogDebug($"PropHandler: Registered: {prop.Name}.");
    }

    internal static void UnregisterProp(Prop prop)
    {
        if (ActiveProps.Remove(prop))
        {
            Logger.LogDebug($"PropHandler: Unregistered: {prop.Name}.");
        }
    }

    internal static void UnregisterAllProps()
    {
        // Iterates over a copy because each Delete removes its prop from ActiveProps; the Clear
        // afterwards empties whatever remains.
        foreach (var prop in ActiveProps.ToList())
        {
            prop.Delete();
        }

        ActiveProps.Clear();
    }
}
