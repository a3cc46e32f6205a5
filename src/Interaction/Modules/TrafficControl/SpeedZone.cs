/*
 * Wraps one world speed zone that is created on construction; Clear removes it, and any later
 * Clear does nothing because the id is set to null.
 */
using Rage;

namespace PolicingRedefined.Interaction.Modules.TrafficControl
{
    internal sealed class SpeedZone
    {
        private uint? _zoneId;

        public SpeedZone(Vector3 position, float radius, float speed)
        {
            _zoneId = World.AddSpeedZone(position, radius, speed);
        }

        public void Clear()
        {
            if (_zoneId != null)
            {
                World.RemoveSpeedZone((uint) _zoneId);
            }

            _zoneId = null;
        }
    }
}
