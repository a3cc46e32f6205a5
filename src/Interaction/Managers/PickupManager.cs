/*
 * Turns weapon pickups that the player collects into items in the player's inventory. Initialize
 * subscribes a handler to a native network event. For each event that carries data, the handler
 * maps the pickup type to a weapon type. It then looks up the world object whose handle matches
 * the event's pickup index and wraps it as a Pickup. Next it shows a notification and adds either
 * a melee WeaponItem or a FirearmItem. Finally it strips matching items from the pickup's last
 * owner's pat-down list.
 */
using System;
using System.Linq;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.General;
using PolicingRedefined.Settings;
using Rage;
using Rage.Native;

namespace PolicingRedefined.Interaction.Managers
{
    /// <summary>
    /// Manages weapon pickups and converts them to inventory items.
    /// </summary>
    internal static class PickupManager
    {
        /// <summary>
        /// Events are only handled after this subscription, so it must run before any pickup can be
        /// converted.
        /// </summary>
        internal static void Initialize()
        {
            Logger.LogDebug("Initialized: PickupManager.");
            NativeFunction.Natives.xF92099527DB8E2A7(128, true);
            NativeEvents.SubscribeToNetwork<AmbientPickupEvent>(166, (hasData, eventData) =>
            {
                OnNetworkPlayerCollectedAmbientPickup(hasData, eventData);
            });
        }

        /// <summary>
        /// Passes the same value, 128, that Initialize passed to its first native call.
        /// </summary>
        internal static void Reset()
        {
            NativeFunction.Natives.x762DB2D380B48D04(128);
            Logger.LogDebug("PickupManager: Reset.");
        }

        private static void OnNetworkPlayerCollectedAmbientPickup(bool hasData, AmbientPickupEvent eventData)
        {
            // Events without data are dropped before any lookup or notification.
            if (!hasData)
                return;

            // Get weapon type from pickup type
            uint weaponType = NativeFunctions.GetWeaponTypeFromPickupType(eventData.PickupType);
            // A zero weapon type ends handling with nothing logged, shown or added.
            if (weaponType == 0)
                return;

            // Get display name
            string weaponName = WeaponHelper.GetWeaponName(weaponType);
            Logger.LogDebug($"OnNetworkPlayerCollectedAmbientPickup: Collected '{weaponName}' ({weaponType}).");

            // Find the pickup object in the world by its handle
            PolicingRedefined.Engine.Entities.Pickup pickupEntity = null;
            // Scans every world object and compares each handle, cast to uint, with the event's
            // pickup index, keeping the first match.
            Rage.Object pickupObject = Rage.World.EnumerateObjects()
                .FirstOrDefault(obj => obj.Exists() && (uint)obj.Handle == eventData.PickupIndex);
            
            // When no object matches, pickupEntity stays null and the item is still added with a
            // null pickup; the later null-conditional check then skips the owner cleanup.
            if (pickupObject != null)
            {
                pickupEntity = new PolicingRedefined.Engine.Entities.Pickup(pickupObject);
            }
            else
            {
                Logger.LogWarn("OnNetworkPlayerCollectedAmbientPickup: Failed to find pickup object in game world.");
            }

            // Determine if melee or firearm
            if (WeaponHelper.IsMeleeWeapon(weaponType))
            {
                // Notify player
                BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.Inventory}",
                    string.Format(PRSettingsHolder.LSettings.InventoryWeaponPickup, $"~y~{weaponName.ToUpper()}~s~"), false);

                // Convert to melee weapon item
                PlayerInventory.AddWeaponItems(new WeaponItem($"~r~{weaponName}~s~", pickupEntity, "", EItemChance.Normal)
                {
                    WeaponModelHash = weaponType
                });    

                // Remove corresponding weapon from ped's inventory
                if (pickupEntity?.LastOwner != null && pickupEntity.LastOwner.Exists())
                {
                    var pedData = PedRuntimeDataController.GetPedRuntimeData(pickupEntity.LastOwner);
                    // RemoveAll drops every WeaponItem with this model hash, so an owner who
                    // carried two of the same knife loses both entries.
                    pedData.PedPatDownItems.RemoveAll(item =>
                        item is WeaponItem weaponItem && weaponItem.WeaponModelHash == weaponType);
                }
            }
            else
            {
                // Notify player
                BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.Inventory}",
                    string.Format(PRSettingsHolder.LSettings.InventoryFirearmPickup, $"~y~{weaponName.ToUpper()}~s~"), false);

                // The scratched-serial and stolen rolls use separate settings chances and are
                // independent, so one firearm can be both.
                EFirearmState firearmState = Helper.GetRandomChance(PRSettingsHolder.ISettings.SearchItemWeaponScratchedSN)
                    ? EFirearmState.ScratchedSN : EFirearmState.Normal;
                bool isStolen = Helper.GetRandomChance(PRSettingsHolder.ISettings.SearchItemWeaponStolen);

                // Convert to firearm item
                PlayerInventory.AddFirearmItems(new FirearmItem($"~r~{weaponName}~s~", pickupEntity, isStolen, "", true, firearmState, EItemChance.Normal)
                {
                    WeaponModelHash = weaponType
                });

                // Remove corresponding weapon from ped's inventory
                if (pickupEntity?.LastOwner != null && pickupEntity.LastOwner.Exists())
                {
                    var pedData = PedRuntimeDataController.GetPedRuntimeData(pickupEntity.LastOwner);
                    // Only FirearmItem entries are matched here, so a plain WeaponItem with the
                    // same hash stays in the owner's list.
                    pedData.PedPatDownItems.RemoveAll(item =>
                        item is FirearmItem firearmItem && firearmItem.WeaponModelHash == weaponType);
                }
            }
        }
    }
}
