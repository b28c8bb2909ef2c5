/*
 * Holds a car's back-fire and rev-limit events; Play and PlayRevLimit start them on request, and
 * each frame the back-fire Power parameter follows rpm.
 */
using UnityEngine;

public class FMODPopExhaust : FMODBaseScript
{
    private const string defaultPopEvent = "event:/GameEvents/Back-fire/Default";
    private const string defaultRevEvent = "event:/GameEvents/RevLimit/Default";

    private FMODEventNode m_popInstance;
    private FMODEventNode.Parameter m_powerParam;
    private FMODEventNode m_revInstance;

    protected override bool OnEnableHandler()
    {
        if (!(bool)raceCar)
        {
            return false;
        }
        if (CreateCarNamedNode(ref m_popInstance, "event:/GameEvents/Cars/{0}/Back-fire", defaultPopEvent))
        {
            m_powerParam = m_popInstance.RegisterParameter("Power");
        }
        CreateCarNamedNode(ref m_revInstance, "event:/GameEvents/Cars/{0}/RevLimit", defaultRevEvent);
        return base.OnEnableHandler();
    }

    public void Play()
    {
        m_popInstance.Start();
    }

    public void PlayRevLimit()
    {
        m_revInstance.Start();
    }

    protected override void UpdateSound(float dt)
    {
        base.UpdateSound(dt);
        float rpm = raceCar.carX.rpm;
        if (rpm > 2000f)
        {
            // Power maps 2000 to 6000 rpm onto 0 to 1, so 4000 rpm gives 0.5; below 2000 rpm the
            // last value is kept.
            m_powerParam.SetValue(Mathf.Clamp01((rpm - 2000f) / 4000f));
        }
    }
}
