using DB.Meta;

namespace LocalCaching.Model
{
    // The spec sheet of one car setup as the setups screen and the specs table show it.
    public class CarProfileProxy
    {
        public int id;
        public int carId;
        public string name = "";
        public int cost;
        public int sort;
        // icon name of the drive layout
        public string transmission = "";
        // km/h
        public int topSpeed;
        // seconds to 100 km/h in the current culture's number format ("F1")
        public string accelTo100kmh = "";
        // hp @ rpm
        public int maxPower;
        public int maxPowerRPM;
        // Nm @ rpm
        public int maxTorque;
        public int maxTorqueRPM;
        // kg
        public int weight;
        public PlayerCarProfile.DynoInfo dyno;
    }
}
