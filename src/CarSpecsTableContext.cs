/*
 * Fills a car spec table with the car's title, class, class gradient, localized spec strings and
 * five animated slider bars. SetData takes a car record, finds the profile the player has picked
 * for that car and passes it to InitProfileInfo. Each slider value is scaled against the lowest
 * and highest value across all profiles of the same car, which InitSetupsRanges collects into
 * m_setupsRange. So the ranges must be rebuilt before MakeParams reads them. Acceleration time and
 * weight are inverted, so a smaller number gives a longer bar.
 */
using Binding;
using Binding.Base;
using DG.Tweening;
using LocalCaching.Manager;
using LocalCaching.Model;
using UnityEngine;
using UnityEngine.UI;

public class CarSpecsTableContext : BaseBindingBehaviourTarget
{
    public readonly StringProperty carTitle = new StringProperty();
    public readonly StringProperty carClass = new StringProperty();

    public readonly SpriteProperty classSpriteGradient = new SpriteProperty();
    public readonly SpriteProperty carProfileSprite = new SpriteProperty();

    public readonly StringProperty carProfile = new StringProperty();
    public readonly StringProperty transmissionIcon = new StringProperty();
    public readonly StringProperty cardlcName = new StringProperty();
    public readonly StringProperty topSpeed = new StringProperty();
    public readonly StringProperty accelTo100Kmh = new StringProperty();
    public readonly StringProperty maxPower = new StringProperty();
    public readonly StringProperty maxTorque = new StringProperty();
    public readonly StringProperty weight = new StringProperty();
    /// <summary>
    /// Indexed by the integer value of ProfileName, so the array order must follow Stock, Turbo,
    /// Racing, Drift, Ultimate.
    /// </summary>
    public Sprite[] profileSprites;
    /// <summary>
    /// Indexed by class number minus one: class 1 reads element 0.
    /// </summary>
    public Sprite[] classGradients;
    public Color[] classColors;

    [SerializeField]
    private Slider topSpeedSlider;
    [SerializeField]
    private Slider accelerationSlider;
    [SerializeField]
    private Slider powerSlider;
    [SerializeField]
    private Slider torqueSlider;
    [SerializeField]
    private Slider weightSlider;

    [DI.Dependency]
    private GamePrefs m_prefs;
    [DI.Dependency]
    private DB.BaseModel m_baseModel;
    [DI.Dependency]
    private PlayerCarFactory m_carFactory;
    /// <summary>
    /// Lowest value ShiftMinRange can return for an in-range input; its 0.7 span brings a
    /// normalized 1 up to 1.0.
    /// </summary>
    const float MinRangeValue = 0.3f;
    const float MaxRangeValue = 1f;
    /// <summary>
    /// GetProfileSprite parses profile names into this enum by exact spelling, and the resulting
    /// number picks the sprite.
    /// </summary>
    public enum ProfileName
    {
        Stock,
        Turbo,
        Racing,
        Drift,
        Ultimate
    }

    /// <summary>
    /// Per-car min/max table, rebuilt from scratch each time InitProfileInfo runs.
    /// </summary>
    private CarSpecsTableContext.SetupsRange m_setupsRange = new CarSpecsTableContext.SetupsRange();
    private Params m_oldParams;
    private Params m_params;

    /// <summary>
    /// Falls back to the injector when m_prefs was not injected; the other two dependencies are
    /// resolved only in that case.
    /// </summary>
    void Awake()
    {
        if (!m_prefs)
        {
            m_prefs = DI.DependencyInjector.Resolve<GamePrefs>();
            m_baseModel = DI.DependencyInjector.Resolve<DB.BaseModel>();
            m_carFactory = DI.DependencyInjector.Resolve<PlayerCarFactory>();
        }
    }

    protected override void OnActivate()
    {
        base.OnActivate();

    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
    }

    /// <summary>
    /// coinsFactor serves as the class number. The gradient is set only when the class does not
    /// exceed the gradient count; otherwise the previous sprite stays bound.
    /// </summary>
    public void InitCarInfo(DB.Meta.PlayerCar carInfo)
    {
        carTitle.value = carInfo.name;
        carClass.value = FormatClassCar(carInfo);
        if (carInfo.coinsFactor <= classGradients.Length)
            classSpriteGradient.value = GetClassGradient(carInfo);
    }

    /// <summary>
    /// Each spec is paired with its localized unit, and power and torque also get their rpm, as
    /// "{value} {unit} ({rpm} {rpm unit})". The ranges are rebuilt before the sliders are updated
    /// because MakeParams reads them.
    /// </summary>
    public void InitProfileInfo(CarProfileProxy profile)
    {
        carProfile.value = profile.name;
        carProfileSprite.value = GetProfileSprite(profile.name);
        transmissionIcon.value = profile.transmission;

        topSpeed.value = string.Format("{0} {1}", profile.topSpeed, LocalizationKeys.garage_setup_km_h.Localized());
        // accelTo100kmh arrives as text and is shown as-is; it is parsed to a number only for the
        // slider.
        accelTo100Kmh.value = profile.accelTo100kmh + " " + LocalizationKeys.garage_setup_second.Localized();
        maxPower.value = string.Format("{0} {1} ({2} {3})", profile.maxPower, LocalizationKeys.garage_setup_hp.Localized(), profile.maxPowerRPM, LocalizationKeys.garage_setup_rpm.Localized());
        maxTorque.value = string.Format("{0} {1} ({2} {3})", profile.maxTorque, LocalizationKeys.garage_setup_nm.Localized(), profile.maxTorqueRPM, LocalizationKeys.garage_setup_rpm.Localized());
        weight.value = string.Format("{0} {1}", profile.weight, LocalizationKeys.garage_setup_kg.Localized());

        InitSetupsRanges(profile.carId);
        UpdateProfilePreviewParams(profile);
    }

    /// <summary>
    /// Returns when m_prefs was never resolved. When no matching profile is found, only the title
    /// and class change, and the specs and sliders keep their old values.
    /// </summary>
    public void SetData(DB.Meta.PlayerCar carInfo)
    {
        if (m_prefs == null)
            return;
        
        InitCarInfo(carInfo);
        CarProfileProxy profile = GetProfileCar(carInfo.id);
        if (profile != null)
            InitProfileInfo(profile);
    }

    /// <summary>
    /// Every min starts at float.MaxValue and every max at 0, so the first profile sets both. With
    /// an empty list the max stays below the min, and CalcParam then returns 0 for every stat.
    /// </summary>
    private void InitSetupsRanges(int carId)
    {
        m_setupsRange.SetDefaults();

        foreach (CarProfileProxy profile in CarProfileCacheManager.GetProfileList(m_baseModel, m_carFactory, carId))
        {
            m_setupsRange.minTopSpeed = System.Math.Min(m_setupsRange.minTopSpeed, profile.topSpeed);
            m_setupsRange.maxTopSpeed = System.Math.Max(m_setupsRange.maxTopSpeed, profile.topSpeed);
            m_setupsRange.minPower = System.Math.Min(m_setupsRange.minPower, profile.maxPower);
            m_setupsRange.maxPower = System.Math.Max(m_setupsRange.maxPower, profile.maxPower);
            m_setupsRange.minTorque = System.Math.Min(m_setupsRange.minTorque, profile.maxTorque);
            m_setupsRange.maxTorque = System.Math.Max(m_setupsRange.maxTorque, profile.maxTorque);
            // float.Parse uses the current culture and throws on text it cannot read as a number.
            var accelTo100Kmh = float.Parse(profile.accelTo100kmh);
            m_setupsRange.minAccelTo100Kmh = System.Math.Min(m_setupsRange.minAccelTo100Kmh, accelTo100Kmh);
            m_setupsRange.maxAccelTo100Kmh = System.Math.Max(m_setupsRange.maxAccelTo100Kmh, accelTo100Kmh);
            m_setupsRange.minWeight = System.Math.Min(m_setupsRange.minWeight, profile.weight);
            m_setupsRange.maxWeight = System.Math.Max(m_setupsRange.maxWeight, profile.weight);
        }
    }

    /// <summary>
    /// Example: top speeds span 200 to 300, and this profile has 250. CalcParam gives 0.5 and
    /// ShiftMinRange gives 0.65. For acceleration the quickest time gives 1 - 0 = 1, which is a
    /// full bar.
    /// </summary>
    private Params MakeParams(CarProfileProxy info)
    {
        var preview = new Params();
        float speedParam = CalcParam(m_setupsRange.minTopSpeed, m_setupsRange.maxTopSpeed, info.topSpeed);
        preview.speed = ShiftMinRange(speedParam);
        float powerParam = CalcParam(m_setupsRange.minPower, m_setupsRange.maxPower, info.maxPower);
        preview.power = ShiftMinRange(powerParam);
        float torqueParam = CalcParam(m_setupsRange.minTorque, m_setupsRange.maxTorque, info.maxTorque);
        preview.torque = ShiftMinRange(torqueParam);
        float accelerationParam = 1 - CalcParam(m_setupsRange.minAccelTo100Kmh, m_setupsRange.maxAccelTo100Kmh, float.Parse(info.accelTo100kmh));
        preview.accelTo100Kmh = ShiftMinRange(accelerationParam);
        float weightParam = 1 - CalcParam(m_setupsRange.minWeight, m_setupsRange.maxWeight, info.weight);
        preview.weight = ShiftMinRange(weightParam);
        return preview;
    }

    /// <summary>
    /// DOValue tweens each slider to its target over one second; unassigned sliders are skipped.
    /// </summary>
    private void UpdateProfilePreviewParams(CarProfileProxy info)
    {
        m_params = MakeParams(info);
        if(m_oldParams == null)
            m_oldParams = m_params;

        if (topSpeedSlider)
        {
            topSpeedSlider.DOValue(m_params.speed, 1f);
        }
        if (accelerationSlider)
        {
            accelerationSlider.DOValue(m_params.accelTo100Kmh, 1f);
        }
        if (powerSlider)
        {
            powerSlider.DOValue(m_params.power, 1f);
        }
        if (torqueSlider)
        {
            torqueSlider.DOValue(m_params.torque, 1f);
        }
        if (weightSlider)
        {
            weightSlider.DOValue(m_params.weight, 1f);
        }
        m_oldParams = m_params;
    }

    /// <summary>
    /// Returns an empty string when the player's chosen profile id has no record.
    /// </summary>
    private string GetProfileName(int id)
    {
        int profileId = m_prefs.carSettings.GetProfileIdForCar(id);
        DB.Meta.PlayerCarProfile playerCarProfile = m_baseModel.GetById<DB.Meta.PlayerCarProfile>(profileId);
        if (playerCarProfile != null)
            return playerCarProfile.name;
        return "";
    }

    public string FormatClassCar(DB.Meta.PlayerCar car)
    {
        return FormatClassCar(car.coinsFactor);
    }

    /// <summary>
    /// F0 rounds, so 2.6 is shown as "class 3", while GetClassGradient truncates 2.6 to class 2.
    /// </summary>
    public string FormatClassCar(float classCar)
    {
        return string.Format("class {0:F0}", classCar);
    }

    /// <summary>
    /// Index is the truncated class minus one; a class below 1 or above the array length throws
    /// IndexOutOfRangeException.
    /// </summary>
    public Sprite GetClassGradient(float classCar)
    {
        return classGradients[((int)classCar) - 1];
    }

    public Sprite GetClassGradient(DB.Meta.PlayerCar car)
    {
        return GetClassGradient(car.coinsFactor);
    }

    /// <summary>
    /// Enum.Parse is case-sensitive and throws ArgumentException for a name that is not in
    /// ProfileName.
    /// </summary>
    public Sprite GetProfileSprite(string profileName)
    {
        ProfileName type = (ProfileName)System.Enum.Parse(typeof(ProfileName), profileName);
        return profileSprites[(int)type];
    }

    public Color GetClassColor(float classCar)
    {
        return classColors[((int)classCar) - 1];
    }

    /// <summary>
    /// Picks a profile by its position in the car's profile list, not by id. It does so only when
    /// the player's chosen profile record exists; a byte position is never negative.
    /// </summary>
    private CarProfileProxy GetProfileCar(int carId, byte profileNumber)
    {
        int profileId = m_prefs.carSettings.GetProfileIdForCar(carId);
        DB.Meta.PlayerCarProfile playerCarProfile = m_baseModel.GetById<DB.Meta.PlayerCarProfile>(profileId);
        if (playerCarProfile != null)
        {
            var profiles = CarProfileCacheManager.GetProfileList(m_baseModel, m_carFactory, carId);
            if (profiles.Count > 0 && profileNumber < profiles.Count)
                return profiles[profileNumber];
        }
        return null;
    }

    /// <summary>
    /// Returns the entry in the car's profile list whose id equals the player's chosen profile, or
    /// null when the record or the match is missing.
    /// </summary>
    private CarProfileProxy GetProfileCar(int carId)
    {
        int profileId = m_prefs.carSettings.GetProfileIdForCar(carId);
        DB.Meta.PlayerCarProfile playerCarProfile = m_baseModel.GetById<DB.Meta.PlayerCarProfile>(profileId);
        if (playerCarProfile != null)
        {
            var profiles = CarProfileCacheManager.GetProfileList(m_baseModel, m_carFactory, carId);
            foreach (var carProfile in profiles)
            {
                if (carProfile.id == playerCarProfile.id)
                    return carProfile;
            }
        }
        return null;
    }

    /// <summary>
    /// Example: min 5, max 9, value 7 gives 2 / 4 = 0.5. A zero or negative range returns 0, and
    /// values outside the range are not clamped.
    /// </summary>
    public static float CalcParam(float minValue, float maxValue, float value)
    {
        float range = maxValue - minValue;
        if (range > 0)
            return (value - minValue) / range;
        return 0f;
    }

    /// <summary>
    /// 100f * 0.007f is 0.7, so an input of 0 to 1 maps to 0.3 to 1.0.
    /// </summary>
    public static float ShiftMinRange(float value) // сдвигаем ползунки так визуально было больше заметно
    {
        return MinRangeValue + value * 100f * 0.007f;
    }

    /// <summary>
    /// SetDefaults must run before the values are folded in, or stale bounds from an earlier car
    /// would stay.
    /// </summary>
    private class SetupsRange
    {
        public float minTopSpeed;
        public float maxTopSpeed;
        public float minPower;
        public float maxPower;
        public float minTorque;
        public float maxTorque;
        public float minAccelTo100Kmh;
        public float maxAccelTo100Kmh;
        public float minWeight;
        public float maxWeight;

        public void SetDefaults()
        {
            minTopSpeed = float.MaxValue;
            minPower = float.MaxValue;
            minTorque = float.MaxValue;
            minAccelTo100Kmh = float.MaxValue;
            minWeight = float.MaxValue;

            maxTopSpeed = 0;
            maxPower = 0;
            maxTorque = 0;
            maxAccelTo100Kmh = 0;
            maxWeight = 0;
        }
    }

    /// <summary>
    /// Slider targets for one profile, each from 0.3 to 1.0 when the stat lies within the car's
    /// range.
    /// </summary>
    private class Params
    {
        public float speed;
        public float power;
        public float torque;
        public float accelTo100Kmh;
        public float weight;
    }
}
