using System.Collections.Generic;
using CarProfile;

namespace DB.Meta
{
    // A setup of a car (Stock, Turbo, Racing, Drift, Ultimate).
    public partial class PlayerCarProfile : BaseMeta
    {
        // The tuning parameters the dyno may change for this setup.
        public class DynoInfo
        {
            public List<CarProfileController> controllers = new List<CarProfileController>();
        }

        public int carId;
        public string name = "";
        public int cost;
        public int requiredLevel = 1;
        public bool defaultLocked = true;
        public int sort;
        public DynoInfo dynoInfo = new DynoInfo();
    }
}
