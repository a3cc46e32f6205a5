/*
 * Wraps a spawned game vehicle for a backup unit, exposing its model, heading, driver and position
 * and forwarding the ISpatial distance queries to the entity. Static factories build one wrapper
 * per service and attach a map blip in that service's color, keeping the color in
 * LastSetBlipColor. The helicopter factory adds no blip, so its Blip stays null. Dismiss removes
 * the blip and releases the vehicle's persistence rather than deleting the vehicle.
 */
namespace PolicingRedefined.Backup.Entities
{
    using Rage;
    using Rage.Native;
    using System.Drawing;

    internal sealed class BackupVehicle : ISpatial
    {
        internal Blip Blip { get; private set; }

        /// <summary>
        /// BackupUnit exposes this as OriginalBlipColor; it changes only when SetBlip runs.
        /// </summary>
        internal Color LastSetBlipColor { get; private set; }

        internal Vehicle Entity { get; private set; }

        internal Model Model => Entity.Model;

        internal float Heading => Entity.Heading;

        internal Ped Driver => Entity.Driver;

        public Vector3 Position
        {
            get => Entity.Position;
            // Setting this moves the game entity itself.
            set => Entity.Position = value;
        }

        private BackupVehicle(Vehicle vehicle)
        {
            Entity = vehicle;
        }

        internal void Dismiss()
        {
            if (Blip.Exists())
            {
                Blip.Delete();
            }

            if (Entity.Exists())
            {
                // The vehicle is not deleted; once it is no longer persistent, the game may clean
                // it up.
                Entity.IsPersistent = false;
            }
        }

        private void SetBlip(Color color, float scale)
        {
            LastSetBlipColor = color;
            // Each call creates a new blip attached to the vehicle; each factory calls it once per
            // instance.
            Blip = new Blip(Entity)
            {
                Color = color,
                Scale = scale,
                Order = 4,
            };
        }

        public float DistanceTo(Vector3 position) => Entity.DistanceTo(position);

        public float DistanceTo(ISpatial spatialObject) => Entity.DistanceTo(spatialObject);

        public float DistanceTo2D(Vector3 position) => Entity.DistanceTo2D(position);

        public float DistanceTo2D(ISpatial spatialObject) => Entity.DistanceTo2D(spatialObject);

        public float TravelDistanceTo(Vector3 position) => Entity.TravelDistanceTo(position);

        public float TravelDistanceTo(ISpatial spatialObject) => Entity.TravelDistanceTo(spatialObject);

        internal static BackupVehicle PoliceCar(Vehicle vehicle)
        {
            BackupVehicle car = new BackupVehicle(vehicle);
            car.SetBlip(Color.MidnightBlue, 1f);
            return car;
        }

        internal static BackupVehicle TowTruck(Vehicle vehicle)
        {
            BackupVehicle car = new BackupVehicle(vehicle);
            car.SetBlip(Color.Orange, 1f);
            return car;
        }

        internal static BackupVehicle FireTruck(Vehicle vehicle)
        {
            BackupVehicle car = new BackupVehicle(vehicle);
            car.SetBlip(Color.DarkRed, 1f);
            return car;
        }

        internal static BackupVehicle PoliceHelicopter(Vehicle vehicle)
        {
            return new BackupVehicle(vehicle);
        }


        internal static BackupVehicle Ambulance(Vehicle vehicle)
        {
            BackupVehicle car = new BackupVehicle(vehicle);
            car.SetBlip(Color.DarkGoldenrod, 1f);
            return car;
        }

        internal static BackupVehicle Coroner(Vehicle vehicle)
        {
            BackupVehicle car = new BackupVehicle(vehicle);
            car.SetBlip(Color.Black, 1f);
            return car;
        }

        internal static BackupVehicle AnimalControl(Vehicle vehicle)
        {
            BackupVehicle car = new BackupVehicle(vehicle);
            car.SetBlip(Color.Green, 1f);
            return car;
        }
    }
}
