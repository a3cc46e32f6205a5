/*
 * Holds where a ped was stopped from, as one of two IStoppedFrom shapes: a scenario with its name,
 * position and heading, or a vehicle with the seat index the ped held.
 */
using Rage;

namespace PolicingRedefined.Interaction.Modules.PedStop.Utils;

internal sealed class StoppedFromScenario : IStoppedFrom
{
    internal readonly string ScenarioName;
    internal readonly Vector3 Position;
    internal readonly float Heading;

    internal StoppedFromScenario(string scenarioName, Vector3 position, float heading)
    {
        ScenarioName = scenarioName;
        Position = position;
        Heading = heading;
    }
}

internal sealed class StoppedFromVehicle : IStoppedFrom
{
    internal readonly Vehicle LastVehicle;
    internal readonly int LastSeatIndex;

    internal StoppedFromVehicle(Vehicle lastVehicle, int lastSeatIndex)
    {
        LastVehicle = lastVehicle;
        LastSeatIndex = lastSeatIndex;
    }
}
