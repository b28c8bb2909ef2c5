using System;
using System.Collections.Generic;
using DB;
using DB.Meta;
using DI;
using UnityEngine;
using VinylSystem;

// Car looks: the saved per-car visual settings (this file) and their application to the 3D car (other part files).
// A DI service.
[SimpleJSON.JsonIgnore]
public partial class CarVisualManager
{
    [Flags]
    public enum ApplyFlags
    {
        None = 0,
        CarBodyMain = 1 << 0,
        CarBodyFx = 1 << 1,
        CarBodyAnimation = 1 << 2,
        WheelCap = 1 << 3,
        CarWheels = 1 << 4,
        KitWheels = 1 << 5,
        BodyColor = 1 << 6,
        GlassColor = 1 << 7,
        WheelColor = 1 << 8,
        SmokeColor = 1 << 9,
        AllBody = CarBodyMain | CarBodyFx | CarBodyAnimation | WheelCap | CarWheels | KitWheels,
        All = AllBody | BodyColor | GlassColor | WheelColor | SmokeColor
    }

    public enum CustomizationType
    {
        BodyColor,
        GlassColor,
        RimColor,
        SpokesColor,
        SmokeColor
    }

    // What one car looks like: mounted parts, wheels, paint of body/rims/spokes/glass/smoke, livery.
    // Colours left null use the car's defaults (PlayerCar.default*).
    public partial class VisualSettings
    {
        public List<int> parts = new List<int>();
        // Workshop parts as sent over the network: package id -> part prefab names (local ids differ per machine).
        public Dictionary<ulong, List<string>> networkparts = new Dictionary<ulong, List<string>>();

        public int frontWheels;
        public int rearWheels;
        public int kitFrontWheels;
        public int kitRearWheels;
        public bool useKitWheels;
        public bool lockChangeWheels;
        public bool? winterTires;

        public int? colorId;
        public Color? bodyColor;
        public Color? bodySpecularColor;
        public Color? bodyDuoColor;

        public int? glassColorId;
        public Color? glassColor;

        public int? wheelRimColorFrontId;
        public int? wheelRimColorRearId;
        public Color? wheelRimFrontColor;
        public Color? wheelRimRearColor;
        public Color? wheelRimFrontSpecColor;
        public Color? wheelRimRearSpecColor;
        public Color? wheelRimFrontDuoColor;
        public Color? wheelRimRearDuoColor;

        public int? wheelSpokeColorFrontId;
        public int? wheelSpokeColorRearId;
        public Color? wheelSpokeFrontColor;
        public Color? wheelSpokeRearColor;
        public Color? wheelSpokeFrontSpecColor;
        public Color? wheelSpokeRearSpecColor;
        public Color? wheelSpokeFrontDuoColor;
        public Color? wheelSpokeRearDuoColor;

        public int? smokeColorId;
        public Color? smokeColor;

        public int vinylPresetId = -1;
        public List<VinylLayer> vinylLayers = new List<VinylLayer>();

        // A copy that shares nothing changeable with this one (vinyl layers are shared: they are replaced, not edited).
        public VisualSettings Copy()
        {
            var copy = (VisualSettings)MemberwiseClone();
            copy.parts = new List<int>(parts ?? new List<int>());
            copy.networkparts = new Dictionary<ulong, List<string>>();
            if (networkparts != null)
            {
                foreach (KeyValuePair<ulong, List<string>> pair in networkparts)
                {
                    copy.networkparts.Add(pair.Key, new List<string>(pair.Value));
                }
            }
            copy.vinylLayers = new List<VinylLayer>(vinylLayers ?? new List<VinylLayer>());
            return copy;
        }

        // Back to the car's stock look.
        public void Reset()
        {
            var stock = new VisualSettings();
            parts = stock.parts;
            networkparts = stock.networkparts;
            frontWheels = rearWheels = kitFrontWheels = kitRearWheels = 0;
            useKitWheels = false;
            lockChangeWheels = false;
            winterTires = null;
            colorId = null;
            bodyColor = bodySpecularColor = bodyDuoColor = null;
            glassColorId = null;
            glassColor = null;
            wheelRimColorFrontId = wheelRimColorRearId = null;
            wheelRimFrontColor = wheelRimRearColor = wheelRimFrontSpecColor = wheelRimRearSpecColor = null;
            wheelRimFrontDuoColor = wheelRimRearDuoColor = null;
            wheelSpokeColorFrontId = wheelSpokeColorRearId = null;
            wheelSpokeFrontColor = wheelSpokeRearColor = wheelSpokeFrontSpecColor = wheelSpokeRearSpecColor = null;
            wheelSpokeFrontDuoColor = wheelSpokeRearDuoColor = null;
            smokeColorId = null;
            smokeColor = null;
            vinylPresetId = -1;
            vinylLayers = stock.vinylLayers;
        }

        // The main colour of a category (front wheels for rims and spokes); null = the car's default.
        public Color? GetStateColor(CustomizationType type)
        {
            switch (type)
            {
                case CustomizationType.BodyColor:
                    return bodyColor;
                case CustomizationType.GlassColor:
                    return glassColor;
                case CustomizationType.RimColor:
                    return wheelRimFrontColor;
                case CustomizationType.SpokesColor:
                    return wheelSpokeFrontColor;
                case CustomizationType.SmokeColor:
                    return smokeColor;
                default:
                    return null;
            }
        }

        // False when the settings name parts or paint materials the database does not know.
        public bool IsCorrectForCar(PlayerCar car, BaseModel model)
        {
            if (car == null || parts == null)
            {
                return false;
            }
            Dictionary<int, Customization.CarPart> known = Customization.CarPartDatabase.database;
            if (known != null && known.Count > 0)
            {
                foreach (int part in parts)
                {
                    if (part != 0 && !known.ContainsKey(part))
                    {
                        return false;
                    }
                }
                foreach (int wheel in new[] { frontWheels, rearWheels, kitFrontWheels, kitRearWheels })
                {
                    if (wheel != 0 && wheel != car.defaultWheelId && !known.ContainsKey(wheel))
                    {
                        return false;
                    }
                }
            }
            if (model != null)
            {
                if (colorId.HasValue && model.GetById<CarColorMeta>(colorId.Value) == null)
                {
                    return false;
                }
                if (glassColorId.HasValue && model.GetById<GlassColorMeta>(glassColorId.Value) == null)
                {
                    return false;
                }
                if (smokeColorId.HasValue && model.GetById<SmokeColorMeta>(smokeColorId.Value) == null)
                {
                    return false;
                }
            }
            return true;
        }

        // Workshop parts move from `parts` to `networkparts` (by package and prefab), for sending to other players.
        public VisualSettings MutateToNetworkParts()
        {
            Dictionary<int, Customization.CarPart> known = Customization.CarPartDatabase.database;
            if (known == null)
            {
                return this;
            }
            for (int i = parts.Count - 1; i >= 0; i--)
            {
                if (known.TryGetValue(parts[i], out Customization.CarPart part) && part != null && part.external)
                {
                    if (!networkparts.TryGetValue(part.packetid, out List<string> names))
                    {
                        names = new List<string>();
                        networkparts.Add(part.packetid, names);
                    }
                    names.Add(part.prefab);
                    parts.RemoveAt(i);
                }
            }
            return this;
        }

        // Network parts whose workshop package is installed here go back to local part ids.
        public VisualSettings MutateToLocalParts()
        {
            Dictionary<int, Customization.CarPart> known = Customization.CarPartDatabase.database;
            if (known == null || networkparts == null || networkparts.Count == 0)
            {
                return this;
            }
            var resolved = new List<ulong>();
            foreach (KeyValuePair<ulong, List<string>> package in networkparts)
            {
                var ids = new List<int>();
                foreach (string prefab in package.Value)
                {
                    foreach (KeyValuePair<int, Customization.CarPart> pair in known)
                    {
                        Customization.CarPart part = pair.Value;
                        if (part != null && part.external && part.packetid == package.Key && part.prefab == prefab)
                        {
                            ids.Add(pair.Key);
                            break;
                        }
                    }
                }
                if (ids.Count == package.Value.Count)
                {
                    parts.AddRange(ids);
                    resolved.Add(package.Key);
                }
            }
            foreach (ulong package in resolved)
            {
                networkparts.Remove(package);
            }
            return this;
        }
    }

    // The physics description text of a car profile (Resources/CarProfiles/<name>.xml), null when there is none.
    public static string GetProfileData(string descName)
    {
        if (string.IsNullOrEmpty(descName))
        {
            return null;
        }
        TextAsset asset = Resources.Load<TextAsset>("CarProfiles/" + descName);
        return asset != null ? asset.text : null;
    }

    // Stores the car's look in the player's prefs (saved).
    public void SaveVisualSettingsForCar(int carId, VisualSettings settings)
    {
        GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
        prefs.carSettings.SetVisualForCar(carId, settings);
    }

    // Swaps the tyre meshes of a car after a tyre-type change on the dyno. The tyres' grip comes with the tuned
    // profile the dyno has already applied; the stand-in car model has no tyre meshes to swap.
    public void LoadTyres(RaceCar car, bool useDefault)
    {
    }
}
