using System.Collections.Generic;
using GameOverlay;

namespace VinylSystem
{
    // The decal catalogue: categories (a DLC may gate one) and the vinyls in them.
    public class VinylMeta
    {
        public class Category
        {
            public int id;
            // localization key
            public string name = "";
            public string icon = "";
            public DLCCode dlcCode;
            public int sort;
        }

        public class Vinyl
        {
            public int id;
            public int categoryId;
            public string texturePath = "";
            // colour layers the decal has
            public int colorsCount = 1;
        }

        public List<Category> categorys = new List<Category>();
        public List<Vinyl> vinyls = new List<Vinyl>();

        public Vinyl GetVinylById(int rawId)
        {
            return vinyls.Find(x => x.id == rawId);
        }

        public Category GetCategoryByVinylId(int rawId)
        {
            Vinyl vinyl = GetVinylById(rawId);
            return vinyl != null ? categorys.Find(x => x.id == vinyl.categoryId) : null;
        }

        public List<Vinyl> GetVinylsByCategory(int categoryId)
        {
            return vinyls.FindAll(x => x.categoryId == categoryId);
        }
    }
}
