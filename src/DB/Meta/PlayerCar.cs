using GameOverlay;
using UnityEngine;

namespace DB.Meta
{
    // A car of the catalog. `coinsFactor`'s integer part is the car class (1..5).
    public partial class PlayerCar : BaseMeta
    {
        public class WheelColors
        {
            public int defaultMaterial = 1;
            public Color defaultColor = Color.white;
            public Color defaultSpecularColor = Color.white;
            public Color defaultDuoColor = Color.white;
        }

        public class DefaultWheelsColors
        {
            public WheelColors defaultFrontRimColors = new WheelColors();
            public WheelColors defaultRearRimColors = new WheelColors();
            public WheelColors defaultFrontSpokeColors = new WheelColors();
            public WheelColors defaultRearSpokeColors = new WheelColors();
        }

        public string name = "";
        public string icon = "";
        public int cost;
        public float coinsFactor = 1f;
        public int sort;
        public bool enabled = true;
        public bool forcedDisable;
        public bool defaultLocked = true;
        public GameEventCode eventCode = GameEventCode.Unknown;
        public DLCCode dlcCode;

        public int defaultWheelId;
        public int defaultColorId = 1;
        public int defaultGlassColorId = 1;
        public int defaultSmokeColorId = 1;
        public Color defaultColor = Color.white;
        public Color defaultSpecularColor = Color.white;
        public Color defaultDuoColor = Color.white;
        public DefaultWheelsColors defaultWheelsColors = new DefaultWheelsColors();

        public int carClass
        {
            get { return Mathf.Clamp(Mathf.FloorToInt(coinsFactor), 1, 5); }
        }
    }

    public static class PlayerCarExtensions
    {
        // The feature whose required level gates owning or driving the car: one per car class.
        public static GameGlobalFeature AsGameFeature(this PlayerCar car)
        {
            if (car == null)
            {
                return GameGlobalFeature.Unknown;
            }
            return GameGlobalFeature.CarClass1 + (car.carClass - 1);
        }
    }
}
