// Stand-in for the car physics engine (PelvaLix/CarX): surface templates under the wheels.
using System;
using System.Collections.Generic;
using UnityEngine;

public class CARXSurfaceTemplate
{
    public class WheelSfxData
    {
        public string rollSoundEvent = "";
        public string skidSoundEvent = "";
    }

    public string name = "";
    public bool isTrack;
    public float grip = 1f;
    public WheelSfxData wheelSfxData = new WheelSfxData();
}

public static class CarXSurfaceManager
{
    public const int Asphalt = 0;
    public const int Grass = 1;

    private static readonly List<CARXSurfaceTemplate> s_templates = new List<CARXSurfaceTemplate>
    {
        Make("Asphalt", true, 1f),
        Make("Grass", false, 0.7f),
        Make("Sand", false, 0.6f)
    };

    // The scene tells which template lies under a world point (the track builder sets this);
    // without one every point is asphalt.
    public static Func<Vector3, int> surfaceAtPoint;

    public static int allTemplatesCount => s_templates.Count;

    public static CARXSurfaceTemplate Get(int index)
    {
        return index >= 0 && index < s_templates.Count ? s_templates[index] : null;
    }

    public static int SurfaceAt(Vector3 point)
    {
        var f = surfaceAtPoint;
        int id = f != null ? f(point) : Asphalt;
        return id >= 0 && id < s_templates.Count ? id : Asphalt;
    }

    private static CARXSurfaceTemplate Make(string name, bool isTrack, float grip)
    {
        var t = new CARXSurfaceTemplate { name = name, isTrack = isTrack, grip = grip };
        t.wheelSfxData.rollSoundEvent = "event:/GameEvents/Surfaces/" + name + "/Roll";
        t.wheelSfxData.skidSoundEvent = "event:/GameEvents/Surfaces/" + name + "/Skid";
        return t;
    }
}
