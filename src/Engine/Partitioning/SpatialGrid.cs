using System.Collections.Generic;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Engine.Partitioning
{
    /// <summary>
    /// Takes the world and splits it up into cells. 
    /// </summary>
    internal sealed class SpatialGrid<T> where T : Entity
    {
        /// <summary>
        /// Initial list capacity for each new cell, to avoid early regrowth.
        /// </summary>
        private const int CellCapacity = 20;
        private readonly float _cellSize;

        private readonly Dictionary<Vector2, List<T>> _cells = new();

        /// <summary>
        /// Create a new SpatialGrid
        /// </summary>
        /// <param name="cellSize">Grid size (square cell)</param>
        internal SpatialGrid(float cellSize)
        {
            _cellSize = cellSize;
        }

        // Add value to the appropriate grid cell
        internal void Add(T value)
        {
            // The cell is fixed at add time, so an entity that moves stays in its old cell until
            // Clear and re-adding.
            Vector2 cell = GetCellPosition(value.Position);

            if (!_cells.TryGetValue(cell, out var list))
            {
                list = new List<T>(CellCapacity);
                _cells[cell] = list;
            }

            list.Add(value);
        }

        // Query over a radius amd append results from overlapping cells.
        internal void Query(Vector3 position, float radius, List<T> results)
        {
            // Compare squared distance
            float radiusSquared = radius * radius;

            // How many cells from the center do we check.
            int cellSpan = (int)System.Math.Ceiling(radius / _cellSize);

            // Center is in integer cell coordinates, so the casts below are exact.
            Vector2 center = GetCellPosition(position);

            // Iterate over each grid cell that could be within the specified radius (our int cell vars) 
            for (int x = -cellSpan; x <= cellSpan; x++)
            {
                for (int y = -cellSpan; y <= cellSpan; y++)
                {
                    Vector2 cell = new((int)center.X + x, (int)center.Y + y);

                    if (!_cells.TryGetValue(cell, out var list) || list.Count == 0)
                        continue;

                    // The count is read once, so items added to this cell during the loop are not
                    // visited.
                    for (int i = list.Count, j = 0; j < i; j++)
                    {
                        T t = list[j];

                        // Just store the result without computation, this is more a case-by-case check when we actually need it. 
                        if (t.Exists() && t.DistanceSquared(position) <= radiusSquared)
                            results.Add(t);
                    }
                }
            }
        }

        internal void Clear()
        {
            _cells.Clear();
        }

        /// <summary>
        /// Floor rather than truncation keeps negative coordinates apart: with cell size 10, X =
        /// -0.5 gives cell -1, not 0.
        /// </summary>
        private Vector2 GetCellPosition(Vector3 position)
        {
            // Cast into integers
            int x = (int)System.Math.Floor(position.X / _cellSize);
            int y = (int)System.Math.Floor(position.Y / _cellSize);
            
            return new Vector2(x, y);
        }
    }
}
