/*
 * Builds a weighted random picker of vehicle divisions from one deserialized mapping, and Random
 * then draws from it. Each division is finished before it is wrapped with a weight. When the
 * chances sum to zero, every division gets an equal share instead of its own chance.
 */
namespace PolicingRedefined.Backup.Customization;

using System.Linq;

using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Engine.Utility.Resources;

internal sealed class BackupVehicleDivisionCustomDistribution
{
    private readonly WeightedList<BackupVehicleDivision> _weightedList;
    internal readonly string Name;

    internal int Count => _weightedList.Count;

    internal BackupVehicleDivisionCustomDistribution(BackupVehicleDivisionCustomMapping customMapping)
    {
        Name = customMapping.Name;
        int vehicleDivisionCount = customMapping.VehicleDivisions.Length;

        // Equally weight models if all chances are 0 or undefined.
        int evenChance = -1;
        int totalWeight = customMapping.VehicleDivisions.Sum(vehicleDivision => vehicleDivision.Chance);
        if (totalWeight == 0)
        {
            // Integer division gives each division the same weight, for example three divisions
            // each get 100 / 3 = 33, so the weights total 99.
            evenChance = 100 / vehicleDivisionCount;
        }

        // The array has one slot per division, in the mapping's order.
        WeightedListItem<BackupVehicleDivision>[] weightedItems = new WeightedListItem<BackupVehicleDivision>[vehicleDivisionCount];
        for (int i = 0; i < vehicleDivisionCount; i++)
        {
            BackupVehicleDivision customizedModel = customMapping.VehicleDivisions[i];
            customizedModel.Finish();
            // An evenChance of -1 means no fallback is in use, so whenever the total is nonzero
            // each division keeps its own Chance.
            WeightedListItem<BackupVehicleDivision> weightedItem = new(customizedModel, evenChance == -1 ? customizedModel.Chance : evenChance);
            weightedItems[i] = weightedItem;
        }

        _weightedList = new WeightedList<BackupVehicleDivision>(weightedItems);
    }

    internal BackupVehicleDivision Random()
    {
        // The draw itself is done by the weighted list's Next.
        return _weightedList.Next();
    }
}
