using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Modules.General;

using Rage;

namespace PolicingRedefined.Engine.Entities;

/// <summary>
/// Spike strips: the ones the player carries, and every deployed <see cref="Stinger"/> (the player's and backup units').
/// </summary>
internal static class SpikeStrips
{
    private const int MaxCarriedAmount = 1;
    private const float PlacementDistance = 1f;
    private const float PickUpDistance = 3f;
    private const float VehicleCheckDistance = 12f;

    private static readonly List<Stinger> Stingers = new();
    private static GameFiber _checkFiber;

    /// <summary>
    /// How many spike strips the player carries.
    /// </summary>
    internal static int CurrentAmount { get; private set; }

    /// <summary>
    /// The player's spike strip action (general menu): picks up a strip the player stands at, deploys a carried one,
    /// or, carrying none, grabs them from the nearby patrol vehicle.
    /// </summary>
    internal static void PlayerUseSpikeStrips() => PlayerUseSpikeStripsCore(null, false);

    /// <summary>
    /// The quick spikes shortcut: picks up a strip the player stands at, or grabs strips from this patrol vehicle and deploys one.
    /// </summary>
    internal static void PlayerUseSpikeStrips(this Vehicle patrolVehicle)
    {
        GameFiber.StartNew(() => PlayerUseSpikeStripsCore(patrolVehicle, true), $"{nameof(SpikeStrips)}.{nameof(PlayerUseSpikeStrips)}");
    }

    private static void PlayerUseSpikeStripsCore(Vehicle patrolVehicle, bool deployAfterGrab)
    {
        try
        {
            Ped player = Helper.MainPlayer;
            if (!player.IsAvailable() || player.IsInAnyVehicle(false)) return;

            Stinger nearby = Stingers.Where(s => s.IsPlayerStinger && s.Exists())
                                     .OrderBy(s => Vector3.DistanceSquared(s.Position, player.Position))
                                     .FirstOrDefault();
            if (nearby != null && Vector3.DistanceSquared(nearby.Position, player.Position) <= PickUpDistance * PickUpDistance)
            {
                PlayDropAnimation(player);
                DeleteSpikeStrips(nearby, true);
                return;
            }

            if (CurrentAmount == 0)
            {
                if (!patrolVehicle.Exists() && !PatrolVehicle.GetClosestPatrolVehicleWithinDistance(out patrolVehicle, false, true))
                {
                    Logger.LogDebug($"{nameof(SpikeStrips)}: No spike strips carried and no patrol vehicle nearby.");
                    return;
                }

                GeneralAnimations.GrabFromVehicle(player, 1500);
                CurrentAmount = MaxCarriedAmount;
                Logger.LogDebug($"{nameof(SpikeStrips)}: Player took {CurrentAmount} spike strip(s) from the patrol vehicle.");
                if (!deployAfterGrab) return;
            }

            PlayDropAnimation(player);
            CreateSpikeStrips(player, 1, out _);
            CurrentAmount--;
        }
        catch (ThreadAbortException)
        {
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, $"{nameof(SpikeStrips)}.cs: {nameof(PlayerUseSpikeStrips)}");
        }
    }

    /// <summary>
    /// Lays spike strips in a row on the ground in front of the ped, along the way it faces.
    /// </summary>
    internal static void CreateSpikeStrips(Ped ped, int amount, out List<Stinger> stingers)
    {
        stingers = new List<Stinger>(Math.Max(amount, 0));
        if (!ped.Exists()) return;

        float distance = PlacementDistance;
        for (int i = 0; i < amount; i++)
        {
            Stinger stinger = new(ped.GetOffsetPositionFront(distance + Stinger.Length / 2f), ped.Heading, ped == Helper.MainPlayer);
            distance += Stinger.Length;

            Stingers.Add(stinger);
            stingers.Add(stinger);
        }

        Logger.LogDebug($"{nameof(SpikeStrips)}: Created {amount} spike strip(s).");

        if (_checkFiber is not { IsAlive: true })
            _checkFiber = GameFiber.StartNew(CheckProcess, $"{nameof(SpikeStrips)}.{nameof(CheckProcess)}");
    }

    /// <summary>
    /// Deletes a spike strip; <paramref name="returnToPlayer"/> gives a strip the player deployed back to the player.
    /// </summary>
    internal static void DeleteSpikeStrips(Stinger stinger, bool returnToPlayer)
    {
        if (stinger == null) return;

        Stingers.Remove(stinger);
        stinger.Delete();

        if (returnToPlayer && stinger.IsPlayerStinger && CurrentAmount < MaxCarriedAmount)
            CurrentAmount++;
    }

    /// <summary>
    /// Deletes every spike strip and empties the player's.
    /// </summary>
    internal static void DeleteAllSpikeStrips()
    {
        foreach (Stinger stinger in Stingers.ToList())
            stinger.Delete();

        Stingers.Clear();
        CurrentAmount = 0;
        _checkFiber.AbortSafe();
        _checkFiber = null;
    }

    private static void CheckProcess()
    {
        try
        {
            while (Stingers.Count > 0)
            {
                GameFiber.Yield();

                Stingers.RemoveAll(s => !s.Exists());
                if (Stingers.Count == 0) break;

                Vehicle[] vehicles = World.GetAllVehicles();
                foreach (Stinger stinger in Stingers.ToList())
                {
                    Vector3 position = stinger.Position;
                    float maxDistSq = (VehicleCheckDistance + Stinger.Length) * (VehicleCheckDistance + Stinger.Length);

                    foreach (Vehicle vehicle in vehicles)
                    {
                        if (vehicle.Exists() && Vector3.DistanceSquared(vehicle.Position, position) <= maxDistSq)
                            stinger.CheckVehicle(vehicle);
                    }
                }
            }
        }
        catch (ThreadAbortException)
        {
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, $"{nameof(SpikeStrips)}.cs: {nameof(CheckProcess)}");
        }
    }

    private static void PlayDropAnimation(Ped player)
    {
        player.Tasks.Clear();
        player.TaskPlayAnim("anim@narcotics@trash", "drop_front", 2f, AnimationFlags.None).WaitForCompletion(3000);
    }
}
