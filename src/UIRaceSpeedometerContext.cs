/*
 * Updates the race speedometer each frame from the car set through SetCar. RPM drives dial fills
 * split at a rev-limit mark. Speed and gear are shown as text, each redrawn only when it changes.
 * A per-car odometer is accumulated in miles and written into the game stats. Start must run after
 * SetCar to find the drift controller and compute the rev-limit mark, and the units follow the
 * km/h preference, which is read every frame.
 */
using System;
using UnityEngine;
using DI;
using TMPro;
using Binding;
using Binding.Base;

public class UIRaceSpeedometerContext : BehaviourBindingTarget
{
    private Property<float> m_currentAngle = new FloatProperty();
    private Property<float> m_speedFill = new FloatProperty();
    private Property<float> m_speedFillMask = new FloatProperty();
    private Property<float> m_overheadFill = new FloatProperty();
    private Property<float> m_speedOverheadFill = new FloatProperty();
    private Property<bool> m_handbrake = new BoolProperty(false);
    private Property<bool> m_isDrift = new BoolProperty(false);
    private Property<string> m_speedValue = new StringProperty();
    private Property<string> m_speedUnit = new StringProperty();

    public TMP_Text speedUnit;
    public TMP_Text distanceUnit;

    /// <summary>
    /// Last drawn speed and odometer values; -1 forces the first draw.
    /// </summary>
    private int m_prevShowSpeed = -1;
    private int m_prevShowDist = -1;

    public Color32 zeroGrayColor = Color.gray;

    private Property<string> m_gearStr = new StringProperty();
    private Property<Color> m_gearColor = new ColorProperty(Color.white);

    Property<bool> m_gearLimitIndication = new BoolProperty(false);

    [SerializeField] private float m_currentRPM;
    [SerializeField] private float m_currentSpeed;
    [SerializeField] private int m_currentGear;
    [SerializeField] private float m_minRPM;
    [SerializeField] private float m_maxRPM;
    [SerializeField] private float m_angleZMin;
    [SerializeField] private float m_angleZMax;
    [SerializeField] private RaceCar m_car;

    [SerializeField] private float m_minFill = 1.0f;
    [SerializeField] private float m_maxFill = 1.0f;

    /// <summary>
    /// Cached RPM range and its inverse, recomputed only when min or max RPM change.
    /// </summary>
    private float m_rangeRPM;
    private float m_invRangeRPM;
    /// <summary>
    /// Null after Start, so the gear and unit labels are written on the first update that has a
    /// car.
    /// </summary>
    private int? m_prevGear;
    private bool? m_prevSpeedUnitKMH;

    private PrefsModels.GlobalModel m_globals;
    private DriftController m_driftController;
    private GamePrefs m_gamePrefs;
    private float m_counterMiles;
    private bool m_mileageCounterInited;
    private int m_carId;

    private Color GEAR_R = Color.red;
    private Color GEAR_N = Color.grey;
    private Color GEAR_D = Color.white;

    public void SetCar(RaceCar car)
    {
        m_car = car;
    }

    private float revLimiter;

    private void Start()
    {
        m_prevGear = null;
        m_prevSpeedUnitKMH = null;
        m_gamePrefs = DependencyInjector.Resolve<GamePrefs>();
        m_globals = m_gamePrefs.globals;

        if (m_car)
        {
            m_driftController = m_car.gameObject.GetComponent<DriftController>();
            // Rounds the engine limiter down to whole thousands and drops one more thousand when
            // it sits less than 500 above that: 7300 gives 6000, and 7800 gives 7000.
            revLimiter = Mathf.Floor(m_car.carX.engineRevLimiter / 1000) * 1000;

            if (m_car.carX.engineRevLimiter - revLimiter < 500)
            {
                revLimiter -= 1000;
            }
        }
    }

    private void Update()
    {
        if (!m_car)
        {
            return;
        }

        bool displayKmh = m_globals.speedKmh;

        m_currentRPM = m_car.carX.rpm;
        m_currentSpeed = displayKmh ? m_car.carX.speedKMH : m_car.carX.speedMPH;
        m_currentGear = m_car.carX.gear;

        // On the first update, loads the stored mileage for the player car, creating a zero entry
        // if it has none.
        if (!m_mileageCounterInited)
        {
            m_mileageCounterInited = true;
            
            if (PlayerCarControl.instance.car.metaInfo != null)
            {
                m_carId = PlayerCarControl.instance.car.metaInfo.id;
                if (!m_gamePrefs.stats.carMileage.ContainsKey(m_carId))
                {
                    m_gamePrefs.stats.carMileage.Add(m_carId, 0f);
                    m_counterMiles = 0f;
                }
                else
                {
                    m_counterMiles = m_gamePrefs.stats.carMileage[m_carId];
                }
            }
        }

        var car = PlayerCarControl.instance.car;

        // Miles gained this frame are mph times seconds over 3600, so 60 mph for one second adds
        // about 0.0167.
        m_counterMiles += (car.carX.speedMPH * Time.deltaTime) / 3600f;
        m_gamePrefs.stats.carMileage[m_carId] = m_counterMiles;

        float r = m_maxRPM - m_minRPM;
        if (m_rangeRPM != r)
        {
            m_rangeRPM = r;
            m_invRangeRPM = 1f / r;
        }

        // When min and max RPM are nearly equal, the fills and needle are left unchanged.
        if (Mathf.Abs(m_rangeRPM) > 0.001f)
        {
            // Example with min 1000, max 8000 and limit 7000: at 7500 RPM the main fill stops at t
            // = 6000/7000, about 0.857, while the mask follows the real RPM to about 0.929.
            var rm_currentRPM = Math.Min(m_currentRPM, revLimiter);
            float t = (rm_currentRPM - m_minRPM) * m_invRangeRPM;
            float f = m_minFill * (1.0f - t) + m_maxFill * t;

            m_speedFill.value = f;

            float tM = (m_currentRPM - m_minRPM) * m_invRangeRPM;
            float fM = m_minFill * (1.0f - tM) + m_maxFill * tM;

            m_speedFillMask.value = fM;

            // The needle angle marks the rev-limit position, so it varies only with the limit or
            // the RPM range.
            float tr = (revLimiter - m_minRPM) * m_invRangeRPM;
            m_currentAngle.value = m_angleZMin * (1.0f - tr) + m_angleZMax * tr;

            // Size of the zone above the limit: 1000/7000, about 0.143, with a max fill of 1. The
            // overhead fill covers the RPM past the limit, clamped to 0..that size, so 7500 RPM
            // gives about 0.071.
            float ofm = m_maxFill * (m_maxRPM - revLimiter) * m_invRangeRPM;
            m_overheadFill.value = ofm;

            m_speedOverheadFill.value =
                Mathf.Clamp(m_maxFill * (m_currentRPM - revLimiter) * m_invRangeRPM, 0.0f, ofm);
        }

        int si = Mathf.FloorToInt(m_currentSpeed);
        if (si != m_prevShowSpeed)
        {
            speedUnit.text = UIUtils.NumToTreeSignString(si);
            // For speeds under 100, the leading '0' characters are greyed.
            if (si < 100)
            {
                SetLeadZerosColor(speedUnit, zeroGrayColor);
            }

            m_prevShowSpeed = si;
        }

        if (!m_prevSpeedUnitKMH.HasValue || m_prevSpeedUnitKMH.Value != displayKmh)
        {
            m_speedUnit.value = displayKmh ? "km/h" : "mp/h";
            m_prevSpeedUnitKMH = displayKmh;
        }

        // Handbrake and drift flags are updated only when the car has a DriftController.
        if (m_driftController)
        {
            m_handbrake.value = m_car.carX.handbrake > 0;
            m_isDrift.value = m_driftController.isDrift;
        }

        m_gearLimitIndication.value = m_currentRPM >= revLimiter;

        // Miles are converted to kilometres by 1.60934 when km/h is shown, then floored and drawn
        // as seven zero-padded digits: 12.7 miles in km/h gives 20.44, shown as 0000020 with the
        // leading zeros greyed.
        var counterInt = Mathf.FloorToInt(displayKmh ? (m_counterMiles * 1.609340f) : m_counterMiles);
        if (m_prevShowDist != counterInt)
        {
            m_prevShowDist = counterInt;
            distanceUnit.text = counterInt.ToString("D7");
            SetLeadZerosColor(distanceUnit, zeroGrayColor);
        }

        if (!m_prevGear.HasValue || m_prevGear.Value != m_currentGear)
        {
            // Positive gears show their number in white, negative gears show R in red, and zero
            // shows N in grey.
            if (m_currentGear > 0)
            {
                m_gearStr.value = m_currentGear.ToString();
                m_gearColor.value = GEAR_D;
            }
            else if (m_currentGear < 0)
            {
                m_gearStr.value = "R";
                m_gearColor.value = GEAR_R;
            }
            else
            {
                m_gearStr.value = "N";
                m_gearColor.value = GEAR_N;
            }

            m_prevGear = m_currentGear;
        }
    }

    /// <summary>
    /// Recolours the leading '0' characters of a TextMeshPro text. It forces a mesh rebuild so
    /// character data exists, then walks the string from the start, painting each character's four
    /// vertex colours, and stops at the first other character.
    /// </summary>
    private static void SetLeadZerosColor(TMP_Text textPro, Color32 color)
    {
        textPro.ForceMeshUpdate();

        var charInfo = textPro.textInfo.characterInfo[0];
        var meshInfoIndex = charInfo.materialReferenceIndex;

        var vertexIndex = charInfo.vertexIndex;
        var vertexColors = textPro.textInfo.meshInfo[meshInfoIndex].colors32;

        string str = textPro.text;

        for (int i = 0; i < str.Length; i++)
        {
            if (str[i] != '0') break;

            vertexColors[vertexIndex] = color;
            vertexColors[vertexIndex + 1] = color;
            vertexColors[vertexIndex + 2] = color;
            vertexColors[vertexIndex + 3] = color;

            // The zeros' quads are taken to lie consecutively in the first character's mesh, four
            // vertices each; "0000020" greys the first five characters.
            vertexIndex += 4;
        }

        textPro.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
    }
}
