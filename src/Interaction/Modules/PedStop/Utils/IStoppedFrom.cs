namespace PolicingRedefined.Interaction.Modules.PedStop.Utils;

/// <summary>
///     Where a stopped ped was taken from (a vehicle or a scenario), to put it back on release.
/// </summary>
internal interface IStoppedFrom
{
}
