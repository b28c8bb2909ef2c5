using UnityEngine;

namespace VinylSystem
{
    // Settings of the livery system (Resources/VinylSystemConfig.json when present).
    public class VinylSystemConfig : ScriptableObject
    {
        private static VinylSystemConfig s_config;

        // load decal textures in the background (preview rendering turns it off)
        public bool asyncLoading = true;
        public int maxLayers = 50;

        public static VinylSystemConfig config
        {
            get
            {
                if (s_config == null)
                {
                    s_config = Resources.Load<VinylSystemConfig>("VinylSystemConfig");
                    if (s_config == null)
                    {
                        s_config = CreateInstance<VinylSystemConfig>();
                    }
                }
                return s_config;
            }
        }
    }
}
