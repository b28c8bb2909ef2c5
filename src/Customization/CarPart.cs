using System.Collections.Generic;
using DB;
using GameOverlay;

namespace Customization
{
    // A body kit part or a wheel (records "CarPart" of the game database, plus workshop parts added at run time).
    // carId 0: fits every car (wheels). A stock part (isDefault) is what a slot shows when nothing is mounted there.
    public class CarPart : BaseMeta
    {
        public int carId;
        // slot category: "wheel", "bumperfront", "bumperrear", "skirts", "hood", "wing", "chassis"...
        public string type = "";
        public string group = "";
        public string prefab = "";
        public int price;
        public bool isDefault;
        public DLCCode DLCCode;
        // slots the part covers besides its own type (a wide body covers the bumpers and skirts)
        public List<string> slots = new List<string>();
        // parts mounted together with this one
        public List<int> forceParts = new List<int>();
        // a workshop part from the package `packetid`
        public bool external;
        public ulong packetid;

        public bool Covers(string slot)
        {
            return type == slot || (slots != null && slots.Contains(slot));
        }

        public bool FitsCar(int car)
        {
            return carId == 0 || carId == car;
        }
    }
}
