using System;
using System.Collections.Generic;
using UnityEngine;

// Named views of the garage camera for the customization screens.
public enum CustomizationCameraPreset
{
    Garage = 0
}

[Serializable]
public class CustomizationCameraPresetData
{
    public CustomizationCameraPreset stateType;
    public CameraRotation.SphCoord position = new CameraRotation.SphCoord(135f, 10f);
    public float duration = 1f;
    public bool idleAfter = true;
}

// Moves the garage camera to a preset view (CameraTo) and remembers which one it shows (currentPreset). One per
// garage scene; made on first use when the scene has none.
public class CustomCameraPresets : MonoBehaviour
{
    private static CustomCameraPresets s_instance;

    public List<CustomizationCameraPresetData> presets = new List<CustomizationCameraPresetData>();

    private CustomizationCameraPresetData m_current;

    public static CustomCameraPresets instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<CustomCameraPresets>();
                if (s_instance == null)
                    s_instance = new GameObject("CustomCameraPresets").AddComponent<CustomCameraPresets>();
            }
            return s_instance;
        }
    }

    public CustomizationCameraPresetData currentPreset
    {
        get
        {
            if (m_current == null)
                m_current = GetPreset(CustomizationCameraPreset.Garage);
            return m_current;
        }
    }

    private void Awake()
    {
        if (s_instance == null)
            s_instance = this;
    }

    public void CameraTo(CustomizationCameraPreset type)
    {
        m_current = GetPreset(type);
        CameraRotation rotation = FindObjectOfType<CameraRotation>();
        if (rotation != null)
            rotation.RotateToPositionResetCenterAndDistance(m_current.position, m_current.duration, m_current.idleAfter);
    }

    public CustomizationCameraPresetData GetPreset(CustomizationCameraPreset type)
    {
        CustomizationCameraPresetData preset = presets.Find(p => p.stateType == type);
        if (preset == null)
        {
            preset = new CustomizationCameraPresetData { stateType = type };
            presets.Add(preset);
        }
        return preset;
    }
}
