/*
 * Plays the turbocharger sounds: a turbine loop whose Boost parameter follows the car's turbo
 * volume, and a blow-off event fired when m_fallRpmChecker reports a falling rpm. Both stop when
 * the engine stops or the car has no turbo.
 */
using UnityEngine;

public class FMODCarTurbo : FMODBaseScript
{
    private const string defaultTurboEvent = "event:/GameEvents/Cars/Default/Turbine";
    private const string defaultTurboBlowOffEvent = "event:/GameEvents/Cars/Default/Blow-off";

    public float minDifferenceRpm = 900;

    private FMODEventNode m_turboNode;
    private FMODEventNode.Parameter m_boostParam;
    private FMODEventNode m_turboBlowOffNode;
    private FMODEventNode.Parameter m_blowoffVolumeParam;

    private CARXFallRpmChecker m_fallRpmChecker;

    protected override bool OnEnableHandler()
    {
        if (!(bool)raceCar)
        {
            return false;
        }
        // minDifferenceRpm is read once here, so changing it after enable does not reach the
        // checker.
        m_fallRpmChecker = new CARXFallRpmChecker(raceCar.carX, minDifferenceRpm);

        if (CreateCarNamedNode(ref m_turboNode, "event:/GameEvents/Cars/{0}/Turbine", defaultTurboEvent))
        {
            m_boostParam = m_turboNode.RegisterParameter("Boost");
        }

        if (CreateCarNamedNode(ref m_turboBlowOffNode, "event:/GameEvents/Cars/{0}/Blow-off", defaultTurboBlowOffEvent))
        {
            m_blowoffVolumeParam = m_turboBlowOffNode.RegisterParameter("Volume");
        }

        return base.OnEnableHandler();
    }

    private void StopBlowoff()
    {
        m_turboBlowOffNode.Stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    protected override void UpdateSound(float dt)
    {
        base.UpdateSound(dt);
        var car = raceCar.carX;
        bool isEngineWorks = car.isEngineWorks;
        bool isPlaying = m_turboNode.IsPlaying();
        bool isBlowOffPlaying = m_turboBlowOffNode.IsPlaying();
        if (!isEngineWorks)
        {
            if (isPlaying)
            {
                m_turboNode.Stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            }

            if (isBlowOffPlaying)
            {
                m_turboBlowOffNode.Stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
            // Returning early leaves the turbo parameters untouched while the engine is off.
            return;
        }

        if (car.engineTurboCharged)
        {
            float fallRpm = 0f;
            float volumeBoost = 0f;
            float blowOff = 0f;
            car.GetEngineTurboParams(out fallRpm, out volumeBoost, out blowOff);
            if (!isPlaying)
            {
                m_turboNode.Start();
            }
            m_boostParam.SetValue(volumeBoost);
            // The checker is queried only while the car is turbocharged and the engine works.
            PlayBlowOffOnFallRpm(blowOff);
        }
        else
        {
            m_turboNode.Stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            StopBlowoff();
        }
    }

    private void PlayBlowOffOnFallRpm(float blowOff)
    {
        if (m_fallRpmChecker.GetIsFallRpm())
        {
            PlayBlowOffIfStopped(blowOff);
        }
    }

    private void PlayBlowOffIfStopped(float blowOff)
    {
        // A blow-off already playing keeps its volume; a new one is set up and started only when
        // blowOff exceeds 0.1, so for example 0.05 sets Volume but plays nothing.
        if (!m_turboBlowOffNode.IsPlaying())
        {
            m_blowoffVolumeParam.SetValue(blowOff);
            if (blowOff > 0.1f)
                m_turboBlowOffNode.Start();
        }

    }
}
