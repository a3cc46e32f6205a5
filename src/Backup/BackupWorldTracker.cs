/*
 * Keeps two spatial grids of nearby peds, rebuilt from the whole world on each Rebuild call: dead
 * peds and stopped peds on foot as guardable, and living non-companion peds in combat as combat
 * targets. Queries return peds within the query radius of a position, memoized per rounded X/Y and
 * grid type until the next Rebuild or Clear.
 */
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Engine.Partitioning;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Modules.PedStop;
using Rage;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PolicingRedefined.Backup;
internal sealed class BackupWorldTracker
{
    #region Lifecycle

    private const float CellSize = 40f;

    private const int CacheCapacity = 120;

    /// <summary>
    /// Squared so Rebuild can compare against DistanceSquared directly; a radius of 100 becomes
    /// 10000.
    /// </summary>
    private readonly float _trackRadiusSquared;

    private readonly float _queryRadius;

    #endregion

    #region Fields

    private readonly SpatialGrid<Ped> _guardable = new(CellSize);
    private readonly SpatialGrid<Ped> _combat = new(CellSize);

    /// <summary>
    /// A cached list is returned to every caller with the same key, so callers share it.
    /// </summary>
    private readonly Dictionary<TrackQuery, List<Ped>> _cache = [];
    /// <summary>
    /// Scratch buffer reused by every uncached query.
    /// </summary>
    private readonly List<Ped> _queryCache = new(CacheCapacity);
    #endregion Fields

    internal BackupWorldTracker(float trackRadius, float queryRadius)
    {
        _trackRadiusSquared = trackRadius * trackRadius;
        _queryRadius = queryRadius;
    }

    internal void Rebuild()
    {
        // Clearing first drops the previous pass's peds and cached results.
        this.Clear();

        // Cache the player ped once
        Ped player = Helper.MainPlayer;

        foreach (Ped p in World.GetAllPeds())
        {
            if (!p.IsHuman
                || !p.IsVisible
                || p == player
                || BackupController.IsPedBackupPed(p)
                || p.IsPedALspdfrCop()
                || p.DistanceSquared(player) > _trackRadiusSquared)
            {
                continue;
            }

            // A ped that passes the filters lands in at most one grid; living peds not in combat,
            // and companions, are not tracked.
            if (p.IsDead)
            {
                _guardable.Add(p);
            }
            else if (p.IsInCombat && !BasePolicePed.IsPedCompanion(p))
            {
                _combat.Add(p);
            }
        }

        // Force track stopped peds even if they are outside the radius
        if (PedStopController.StoppedPeds.Count == 0)
        {
            return;
        }

        // Stopped peds bypass the filters above, including distance; only those out of vehicles
        // are added, dead or alive.
        foreach (Ped ped in PedStopController.StoppedPeds.Keys)
        {
            if (ped.IsInAnyVehicle(false))
            {
                continue;
            }

            _guardable.Add(ped);
        }
    }

    internal List<Ped> QueryGeneral(Vector3 position)
    {
        throw new NotSupportedException();
    }

    internal List<Ped> QueryGuardable(Vector3 position)
    {
        return GetOrCompute(_guardable, position, _queryRadius, EGridType.Guardable);
    }

    internal List<Ped> QueryCombat(Vector3 position)
    {
        return GetOrCompute(_combat, position, _queryRadius, EGridType.Combat);
    }

    internal List<Ped> QueryThreat(Vector3 position)
    {
        throw new NotSupportedException();
    }

    internal void Clear()
    {
        _guardable.Clear();
        _combat.Clear();
        _cache.Clear();
    }

    private List<Ped> GetOrCompute(SpatialGrid<Ped> grid, Vector3 position, float radius, EGridType gridType)
    {
        // Z is ignored and X/Y are rounded, so (12.4, -7.6) and (11.6, -8.4) share the key (12,
        // -8).
        TrackQuery query = new(Snap(position.X), Snap(position.Y), gridType);

        if (_cache.TryGetValue(query, out List<Ped>? cached))
        {
            return cached;
        }

        _queryCache.Clear();
        grid.Query(position, radius, _queryCache);

        // Copied so the cached list does not alias the scratch buffer that the next query clears.
        List<Ped> result = new(_queryCache);
        _cache[query] = result;

        return result;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int Snap(float f) => (int)Math.Round(f);

    private enum EGridType
    {
        Combat,
        Guardable
    }

    private readonly struct TrackQuery(int x, int y, EGridType gridType) : IEquatable<TrackQuery>
    {
        #region Fields

        private readonly int _x = x;
        private readonly int _y = y;
        private readonly EGridType _gridType = gridType;

        #endregion

        #region Methods

        public bool Equals(TrackQuery other)
        {
            return _x == other._x && _y == other._y && _gridType == other._gridType;
        }

        public override bool Equals(object? obj)
        {
            return obj is TrackQuery other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Multiplication binds before XOR; for x=1, y=2, Guardable (1): 1*397^2 = 399, then
            // 399*397^1 = 158402.
            int hash = _x;
            hash = hash * 397 ^ _y;
            hash = hash * 397 ^ (int)_gridType;
            return hash;
        }
        #endregion Methods
    }
}
