using System;
using System.Collections.Generic;
using VinylSystem;

// The saved liveries of one car (kept in CarSettingsModel; the garage shows at most 10).
public class CarVilylsInfo
{
    public class VinylPreset
    {
        public int id;
        // DateTime.ToBinary() of creation
        public long time;
        public List<VinylLayer> layers = new List<VinylLayer>();
    }

    public List<VinylPreset> presets = new List<VinylPreset>();

    // A copy of the list (callers sort it).
    public List<VinylPreset> GetPresetsList()
    {
        return new List<VinylPreset>(presets);
    }

    // A new empty preset with the next id; not yet added.
    public VinylPreset CreatePreset()
    {
        int id = 0;
        foreach (VinylPreset preset in presets)
        {
            id = Math.Max(id, preset.id);
        }
        return new VinylPreset { id = id + 1, time = DateTime.Now.ToBinary() };
    }

    public void AddPreset(VinylPreset preset)
    {
        if (preset != null && !presets.Contains(preset))
        {
            presets.Add(preset);
        }
    }

    public void RemovePreset(VinylPreset preset)
    {
        presets.Remove(preset);
    }
}
