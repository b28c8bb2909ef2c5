/*
 * Fallback force-feedback backend that never touches hardware. It reports no initialization, no
 * wheel and no matching controller, so the manager can always hold a usable object. Surface
 * strengths are still stored and faded each Update the same way as in the hardware backends, but
 * nothing reads them.
 */
using DI;
using GameInput;
using UnityEngine;

public class NullFeedback : IForceFeedbackSystem
{
    private InputManager input;

    private float m_grassEffect;
    private float m_groundEffect;
    private bool m_stopEffectsRequested;

    public bool isInitiated { get; private set; }

    public void Initialize()
    {
        input = DependencyInjector.Resolve<InputManager>();
    }

    public bool IsThisDeviceController(Rewired.Controller controller)
    {
        return false;
    }

    private void UpdateWheelRange()
    {
    }

    public void SetConstantForce(float k)
    {
    }

    public void PlayImpactEffect(float k)
    {
    }

    public void PlayGrassSurfaceEffect(float k)
    {
        k *= InputManager.settings.Params.forceFeedback;
        m_grassEffect = Mathf.Max(m_grassEffect, k);
    }

    public void PlayGravelSurfaceEffect(float k)
    {
        k *= InputManager.settings.Params.forceFeedback;
        m_groundEffect = Mathf.Max(m_groundEffect, k);
    }

    public void StopEffects(bool instant = true)
    {
        m_stopEffectsRequested = true;
        if (instant)
        {
            DoStopEffects();
        }
    }

    /// <summary>
    /// Only clears the pending-stop flag. Unlike the hardware backend, a stop does not reset the
    /// stored surface strengths, which simply fade out in Update.
    /// </summary>
    private void DoStopEffects()
    {
        if (!m_stopEffectsRequested)
        {
            return;
        }
        m_stopEffectsRequested = false;
    }

    public bool IsFFBWheelExist()
    {
        return false;
    }

    public void Enable()
    {
    }

    public void Disable()
    {
    }

    public void Update()
    {
        DoStopEffects();
        m_grassEffect = Mathf.Max(0.0f, m_grassEffect - Time.deltaTime);
        m_groundEffect = Mathf.Max(0.0f, m_groundEffect - Time.deltaTime);
    }
}
