/*
 * Value type for a point on the road's edge: its position, the direction along that side, the
 * position of the road node it came from, and whether that node is a junction. Distances are
 * measured from Position, the only member that can change after construction.
 */
using Rage;

namespace PolicingRedefined.Engine.Entities.Roads
{
    internal struct RoadSide : ISpatial
    {
        public Vector3 Position { get; set; }
        internal readonly Vector3 Direction;
        internal readonly Vector3 Node;

        internal readonly bool IsNodeJunction;

        internal RoadSide(Vector3 position, Vector3 direction, Vector3 node, bool isNodeJunction)
        {
            Position = position;
            Direction = direction;
            Node = node;
            IsNodeJunction = isNodeJunction;
        }

        public float DistanceTo(Vector3 position) => Position.DistanceTo(position);

        public float DistanceTo(ISpatial spatialObject) => Position.DistanceTo(spatialObject);

        public float DistanceTo2D(Vector3 position) => Position.DistanceTo2D(position);

        public float DistanceTo2D(ISpatial spatialObject) => Position.DistanceTo2D(spatialObject);

        public float TravelDistanceTo(Vector3 position) => Position.TravelDistanceTo(position);

        public float TravelDistanceTo(ISpatial spatialObject) => Position.TravelDistanceTo(spatialObject);
    }
}
