/*
 * Value type for one road node: its position, direction and heading, kept consistent by converting
 * whichever one the constructor receives, plus a junction flag. The ISpatial distance members all
 * measure from Position. ToString prints only the position, which is what log lines that
 * interpolate a node show.
 */
using Rage;

namespace PolicingRedefined.Engine.Entities.Roads
{
    internal struct RoadNode : ISpatial
    {
        public Vector3 Position { get; set; }
        internal readonly Vector3 Direction;
        internal readonly float Heading;

        internal readonly bool IsJunction;

        /// <summary>
        /// The direction is derived from the heading, so both fields describe the same orientation.
        /// </summary>
        internal RoadNode(Vector3 position, float heading, bool isJunction)
        {
            Position = position;
            Direction = MathHelper.ConvertHeadingToDirection(heading);
            Heading = heading;
            IsJunction = isJunction;
        }

        /// <summary>
        /// The heading is derived from the direction; this form is used when a path direction has
        /// been computed.
        /// </summary>
        internal RoadNode(Vector3 position, Vector3 direction, bool isJunction)
        {
            Position = position;
            Direction = direction;
            Heading = MathHelper.ConvertDirectionToHeading(direction);
            IsJunction = isJunction;
        }

        public float DistanceTo(Vector3 position) => Position.DistanceTo(position);

        public float DistanceTo(ISpatial spatialObject) => Position.DistanceTo(spatialObject);

        public float DistanceTo2D(Vector3 position) => Position.DistanceTo2D(position);

        public float DistanceTo2D(ISpatial spatialObject) => Position.DistanceTo2D(spatialObject);

        public float TravelDistanceTo(Vector3 position) => Position.TravelDistanceTo(position);

        public float TravelDistanceTo(ISpatial spatialObject) => Position.TravelDistanceTo(spatialObject);

        public override string ToString()
        {
            return Position.ToString();
        }
    }
}
