using System.Collections.ObjectModel;
using DI;
using PrefsModels;
using UnityEngine;

// The graphics options (a DI service) over the saved PrefsModels.GraphicSettings: nine quality items (0 = lowest;
// volumetric fog is off/on), smoke, vsync, resolution and fullscreen. vSync applies at once; the rest applies on
// ApplySettings (at start and on the restart the settings screen offers).
public class GraphicsQuality
{
    // Levels per quality item, as the settings screen lists them.
    private const int LEVELS = 4;

    private GraphicSettings m_settings;

    public GraphicSettings settings
    {
        get
        {
            // the prefs' model (a new one after a restart); a default one, unsaved, before the prefs are loaded
            GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
            if (prefs != null && prefs.graphics != null)
                return prefs.graphics;
            if (m_settings == null)
                m_settings = new GraphicSettings();
            return m_settings;
        }
    }

    public int antiAliasing { get { return settings.antiAliasing; } set { settings.antiAliasing = Level(value); } }
    public int textureQuality { get { return settings.textureQuality; } set { settings.textureQuality = Level(value); } }
    public int anisoLevel { get { return settings.anisoLevel; } set { settings.anisoLevel = Level(value); } }
    public int lod { get { return settings.lod; } set { settings.lod = Level(value); } }
    public int volumetricFog { get { return settings.volumetricFog; } set { settings.volumetricFog = value > 0 ? 1 : 0; } }
    public int shadows { get { return settings.shadows; } set { settings.shadows = Level(value); } }
    public int ao { get { return settings.ao; } set { settings.ao = Level(value); } }
    public int bloom { get { return settings.bloom; } set { settings.bloom = Level(value); } }
    public int motionBlur { get { return settings.motionBlur; } set { settings.motionBlur = Level(value); } }

    // Tyre smoke amount, 0 = none; read by the smoke effects as they spawn.
    public int smokeLevel { get { return settings.smokeLevel; } set { settings.smokeLevel = Mathf.Max(0, value); } }

    public int vSync
    {
        get { return settings.vSync; }
        set
        {
            settings.vSync = value > 0 ? 1 : 0;
            QualitySettings.vSyncCount = settings.vSync;
        }
    }

    public bool fullscreen
    {
        get { return settings.fullscreen != 0; }
        set { settings.fullscreen = value ? 1 : 0; }
    }

    // The resolution of the current mode (windowed and fullscreen keep their own).
    public GraphicSettings.ResolutionInfo resolution
    {
        get { return settings.resolution; }
        set { settings.resolution = value; }
    }

    public ReadOnlyCollection<GraphicSettings.ResolutionInfo> supportedResolutionList
    {
        get { return settings.supportedResolutionsList; }
    }

    // Index of the resolution in supportedResolutionList; an unlisted one gets the listed one nearest in size.
    public int GetResolutionIndex(GraphicSettings.ResolutionInfo info)
    {
        ReadOnlyCollection<GraphicSettings.ResolutionInfo> list = supportedResolutionList;
        if (list.Count == 0 || info == null)
            return 0;

        int best = list.Count - 1;
        long bestDiff = long.MaxValue;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Equals(info))
                return i;
            long diff = System.Math.Abs((long)list[i].width * list[i].height - (long)info.width * info.height);
            if (diff < bestDiff)
            {
                bestDiff = diff;
                best = i;
            }
        }
        return best;
    }

    // Mean of the nine quality items, each scaled to 0..1 (the settings screen's overall slider).
    public float GetOverallLevel()
    {
        float sum = Scale(antiAliasing) + Scale(textureQuality) + Scale(anisoLevel) + Scale(lod)
                    + (volumetricFog > 0 ? 1f : 0f)
                    + Scale(shadows) + Scale(ao) + Scale(bloom) + Scale(motionBlur);
        return sum / 9f;
    }

    public void ApplySettings()
    {
        GraphicSettings.ResolutionInfo res = resolution;
        if (res != null && res.width > 0 && res.height > 0)
            Screen.SetResolution(res.width, res.height, fullscreen);
        else
            Screen.fullScreen = fullscreen;

        QualitySettings.vSyncCount = vSync;
        QualitySettings.antiAliasing = antiAliasing <= 0 ? 0 : 1 << antiAliasing;
        QualitySettings.anisotropicFiltering = anisoLevel <= 0 ? AnisotropicFiltering.Disable
            : anisoLevel == 1 ? AnisotropicFiltering.Enable : AnisotropicFiltering.ForceEnable;
        QualitySettings.masterTextureLimit = LEVELS - 1 - textureQuality;
        QualitySettings.lodBias = 0.5f + 0.5f * lod;
        QualitySettings.shadows = shadows <= 0 ? ShadowQuality.Disable : shadows == 1 ? ShadowQuality.HardOnly : ShadowQuality.All;

        settings.qualityLevel = Mathf.RoundToInt(GetOverallLevel() * (LEVELS - 1));
    }

    private static int Level(int value)
    {
        return Mathf.Clamp(value, 0, LEVELS - 1);
    }

    private static float Scale(int value)
    {
        return (float)Level(value) / (LEVELS - 1);
    }
}
