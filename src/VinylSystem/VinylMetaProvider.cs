using Newtonsoft.Json;
using UnityEngine;

namespace VinylSystem
{
    // The decal catalogue read from Resources/VinylMeta.json.
    public class VinylMetaProvider : Singleton<VinylMetaProvider>
    {
        private const string MetaPath = "VinylMeta";
        private const string CategoryIconsPath = "NewUI/Sprites/Icons/Vinyls/Categories/";

        private VinylMeta m_meta;

        private VinylMetaProvider()
        {
        }

        public VinylMeta meta
        {
            get
            {
                if (m_meta == null)
                {
                    m_meta = Load();
                }
                return m_meta;
            }
        }

        public static Sprite LoadCategorySprite(string icon)
        {
            return UIUtils.LoadUISprite(CategoryIconsPath + icon);
        }

        private static VinylMeta Load()
        {
            TextAsset asset = Resources.Load<TextAsset>(MetaPath);
            if (asset == null)
            {
                GameLog.Print(AlertLevel.Error, "Vinyls", "no " + MetaPath + " in Resources: no decals");
                return new VinylMeta();
            }
            try
            {
                return JsonConvert.DeserializeObject<VinylMeta>(asset.text) ?? new VinylMeta();
            }
            catch (JsonException ex)
            {
                GameLog.Print(AlertLevel.Error, "Vinyls", "bad " + MetaPath + ": " + ex.Message);
                return new VinylMeta();
            }
        }
    }
}
