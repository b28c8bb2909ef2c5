using System.Collections.Generic;

namespace DB.Meta
{
    // Per-car shop prices (id = car id).
    public class ShopInfo : BaseMeta
    {
        // Rim price per wheel group, in the order of CarPartDatabase.GetGroups(carId, "wheel").
        public List<int> wheelPrices = new List<int>();

        public int GetWheelPrice(int groupIndex)
        {
            if (wheelPrices.Count == 0 || groupIndex < 0)
            {
                return 0;
            }
            return wheelPrices[groupIndex < wheelPrices.Count ? groupIndex : wheelPrices.Count - 1];
        }
    }
}
