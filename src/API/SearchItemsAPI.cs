using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Assets.VehicleAttributes;
using Rage;
using Rage.Exceptions;
using System.Collections.Generic;
using System.Linq;

namespace PolicingRedefined.API
{
    /// <summary>
    /// Provides APIs related to search items on peds and vehicles.
    /// </summary>
    public static class SearchItemsAPI
    {
        /// <summary>
        /// Adds a custom search item to a ped.
        /// </summary>
        /// <param name="item"></param>
        /// <exception cref="InvalidHandleableException"></exception>
        public static void AddCustomPedSearchItem(SearchItem item)
        {
            // Throws instead of returning, so callers must handle InvalidHandleableException when
            // the ped is gone.
            if (!item.FoundOnPed.Exists())
                throw new InvalidHandleableException("AddCustomSearchItemToPed: Ped of provided SearchItem does not exist.");

            PedRuntimeDataController.GetPedRuntimeData(item.FoundOnPed).AddPedSearchItem(item);
        }

        /// <summary>
        /// Overwrites all search items on a ped.
        /// </summary>
        /// <param name="ped"></param>
        /// <param name="items"></param>
        public static void OverwritePedSearchItems(Ped ped, params SearchItem[] items)
        {
            // With params, a call with no items passes a zero-length array, not null.
            PedRuntimeDataController.GetPedRuntimeData(ped).OverwritePedSearchItems(items);
        }

        /// <summary>
        /// Returns a copy of all ped search items.
        /// </summary>
        /// <param name="ped"></param>
        public static List<SearchItem> GetPedSearchItems(Ped ped)
        {
            // ToList copies the list, so callers can add or remove entries without touching the
            // ped. The SearchItem objects themselves are still shared.
            return PedRuntimeDataController.GetPedRuntimeData(ped).PedPatDownItems.ToList();
        }

        /// <summary>
        /// Removes all search items on a ped.
        /// </summary>
        /// <param name="ped"></param>
        public static void ClearPedSearchItems(Ped ped) => PedRuntimeDataController.GetPedRuntimeData(ped).ClearPedSearchItems();

        /// <summary>
        /// Adds a custom search item to a ped vehicle.
        /// </summary>
        /// <param name="item"></param>
        /// <exception cref="InvalidHandleableException"></exception>
        public static void AddCustomVehicleSearchItem(SearchItem item)
        {
            // Throws instead of returning, so callers must handle InvalidHandleableException when
            // the vehicle is gone.
            if (!item.FoundInVehicle.Exists())
                throw new InvalidHandleableException("AddCustomVehicleSearchItem: Vehicle of provided SearchItem does not exist.");

            VehicleRuntimeDataController.GetVehicleRuntimeData(item.FoundInVehicle).AddVehicleSearchItem(item);
        }

        /// <summary>
        /// Overwrites all search items on a ped vehicle.
        /// </summary>
        /// <param name="vehicle"></param>
        /// <param name="items"></param>
        public static void OverwriteVehicleSearchItems(Vehicle vehicle, params SearchItem[] items)
        {
            VehicleRuntimeDataController.GetVehicleRuntimeData(vehicle).OverwriteVehicleSearchItems(items);
        }

        /// <summary>
        /// Returns a copy of all vehicle search items.
        /// </summary>
        /// <param name="vehicle"></param>   
        public static List<SearchItem> GetVehicleSearchItems(Vehicle vehicle)
        {
            // This is a shallow copy. Editing the returned list leaves the vehicle untouched, but
            // the items are shared references.
            return VehicleRuntimeDataController.GetVehicleRuntimeData(vehicle).VehicleSearchItems.ToList();
        }

        /// <summary>
        /// Removes all search items on a vehicle.
        /// </summary>
        /// <param name="vehicle"></param>
        public static void ClearVehicleSearchItems(Vehicle vehicle) => VehicleRuntimeDataController.GetVehicleRuntimeData(vehicle).ClearVehicleSearchItems();
    }
}
