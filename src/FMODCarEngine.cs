/*
 * Drives the engine and rev limiter sounds from the car's simulation. The engine event plays only
 * while the engine works, and each frame it receives RPM, a smoothed Load and the average
 * rear-wheel speed. The rev limiter event starts and stops on changes of isRevCut.
 */
using UnityEngine;

public class FMODCarEngine : FMODBaseScript
{
    private const string defaultEngineEvent = "event:/GameEvents/Cars/Default/Engine";
    private const string defaultExhaustEvent = "event:/GameEvents/Cars/Default/Exhaust";
    private const string defaultRevLimiterEvent = "event:/GameEvents/Cars/Default/RevLimiter";

    private FMODEventNode m_engineNode;
    private FMODEventNode.Parameter m_rpmParam;
    private FMODEventNode.Parameter m_loadParam;
    private FMODEventNode.Parameter m_wheelRotationParam;
    private float m_load;
    private FMODEventNode revLimiterNode;
    private bool m_lastRevState;

    protected override bool OnEnableHandler()
    {
        // Cleared so the rev limiter edge check starts from "not cut".
        m_lastRevState = false;
        if (!(bool)raceCar)
        {
            return false;
        }
        if (CreateCarNamedNode(ref m_engineNode, "event:/GameEvents/Cars/{0}/Engine", defaultEngineEvent))
        {
            m_rpmParam = m_engineNode.RegisterParameter("RPM");
            m_loadParam = m_engineNode.RegisterParameter("Load");
            m_wheelRotationParam = m_engineNode.RegisterParameter("WheelRotation");
        }

        CreateCarNamedNode(ref revLimiterNode, "event:/GameEvents/Cars/{0}/RevLimiter", defaultRevLimiterEvent);

        return base.OnEnableHandler();
    }

    protected override void UpdateSound(float dt)
    {
        base.UpdateSound(dt);
        bool isEngineWorks = raceCar.carX.isEngineWorks;
        bool isPlaying = m_engineNode.IsPlaying();
        if (isPlaying && !isEngineWorks)
        {
            m_engineNode.Stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        else if (!isPlaying && isEngineWorks)
        {
            m_engineNode.Start();
        }
        var car = raceCar.carX;
        float rpm = car.rpm;
        float carLoad = car.load;
        float revLimiter = raceCar.carX.engineRevLimiter;
        float revLimiterStep = raceCar.carX.engineRevLimiterStep;
        const float LOAD_ZERO_THRESHOLD = 0.1f;

        float LOAD_GO_UP_SENS = 10f * dt;
        float LOAD_GO_DOWN_SENS = 5f * dt;

        // Load is floored at 0.1 before smoothing, so the engine sound never receives a load below
        // that.
        if (carLoad < LOAD_ZERO_THRESHOLD)
            carLoad = LOAD_ZERO_THRESHOLD;

        // m_load moves toward carLoad by at most 10 per second upward and 5 per second downward;
        // with dt 0.02, m_load 0.3 and carLoad 0.9, m_load becomes 0.5, and a target within one
        // step is taken as is.
        if (carLoad > m_load + LOAD_GO_UP_SENS)
            m_load += LOAD_GO_UP_SENS;
        else if (carLoad < m_load - LOAD_GO_DOWN_SENS)
            m_load -= LOAD_GO_DOWN_SENS;
        else
            m_load = carLoad;

        // Within 50 rpm plus one limiter step of revLimiter, the smoothing is dropped and the raw
        // load is used.
        if (rpm > (revLimiter - (revLimiterStep + 50f)))
            m_load = carLoad;

        m_load = Mathf.Clamp01(m_load);

        m_rpmParam.SetValue(rpm);
        m_loadParam.SetValue(m_load);
        // Acts only on changes, so the limiter event is started once per cut instead of every
        // frame.
        if (m_lastRevState != raceCar.carX.isRevCut)
        {
            m_lastRevState = raceCar.carX.isRevCut;
            if (m_lastRevState)
                revLimiterNode.Start();
            else
                revLimiterNode.Stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        // Averages w over the enabled rear wheels only; with none enabled, the value sent is 0.
        float wheelRotationAver = 0f;
        int wheelCounter = 0;
        const PelvaLix.WheelIndex rearWheelLeftIndex = PelvaLix.WheelIndex.RL;
        const PelvaLix.WheelIndex rearWheelRightIndex = PelvaLix.WheelIndex.RR;
        var wheelLeft = car.GetWheel(rearWheelLeftIndex);
        if (wheelLeft.enabled)
        {
            wheelRotationAver += wheelLeft.w;
            wheelCounter++;
        }
        var wheelRight = car.GetWheel(rearWheelRightIndex);
        if (wheelRight.enabled)
        {
            wheelRotationAver += wheelRight.w;
            wheelCounter++;
        }
        if (wheelCounter > 0)
        {
            wheelRotationAver /= wheelCounter;
        }
        m_wheelRotationParam.SetValue(wheelRotationAver);
    }
}
