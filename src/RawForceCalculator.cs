/*
 * Turns force requests into a single signed value in [-1, 1] and passes it each frame to the
 * callback given to the constructor. A constant force is mixed with sine waves for grass, gravel
 * and impact, whose strengths fade over time.
 */
using GameInput;
using UnityEngine;

public class RawForceCalculator
{
    private float m_impactEffect;

    private float m_grassEffect;
    private float m_groundEffect;
    private bool m_stopEffectsRequested;

    private float m_constEffect;

    /// <summary>
    /// The periods are in the units of m_timeMS, which advances by deltaTime × 10000 per frame.
    /// </summary>
    private const int GRASS_PERIOD = 440;
    private const int GROUND_PERIOD = 140;
    private const int IMPACT_PERIOD = 800;
    private int m_timeMS = 0;

    public bool onlyConstEffect;

    public RawForceCalculator(System.Action<float> setRawForce)
    {
        m_setRawForce = setRawForce;
    }

    /// <summary>
    /// Negates and clamps k before scaling. The value lasts one Update, because Update resets it to
    /// 0, so it must be set every frame.
    /// </summary>
    public void SetConstantForce(float k)
    {
        m_constEffect = InputManager.settings.Params.forceFeedback * Mathf.Clamp(-k, -1.0f, 1.0f);
    }

    public void PlayImpactEffect(float k)
    {
        k *= InputManager.settings.Params.forceFeedback;
        m_impactEffect = Mathf.Max(m_impactEffect, k);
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
            UpdateStoppingEffects();
        }
    }

    /// <summary>
    /// Clears the fading effects and sends 0 to the callback. The constant force is left to
    /// Update's per-frame reset.
    /// </summary>
    private void UpdateStoppingEffects()
    {
        if (!m_stopEffectsRequested)
        {
            return;
        }
        m_stopEffectsRequested = false;

        m_groundEffect = 0.0f;
        m_impactEffect = 0.0f;
        m_grassEffect = 0.0f;

        if (m_setRawForce != null)
            m_setRawForce(0.0f);
    }

    /// <summary>
    /// When disabled, only pending stops run. The effects do not fade, nothing is output and the
    /// constant force is kept.
    /// </summary>
    public void Update(bool disabled)
    {
        UpdateStoppingEffects();

        if (disabled)
        {
            return;
        }

        float deltaTime = Time.deltaTime;

        m_grassEffect = Mathf.Max(0.0f, m_grassEffect - deltaTime);
        m_groundEffect = Mathf.Max(0.0f, m_groundEffect - deltaTime);
        // Impact fades twice as fast. A strength of 1 lasts half a second.
        m_impactEffect = Mathf.Max(0.0f, m_impactEffect - deltaTime * 2.0f);

        float value = m_constEffect;

        // For example, deltaTime 0.02 adds 200. At a time of 110 the grass phase is 110 / 440, a
        // quarter period, so sin gives 1 and a grass strength of 0.5 adds 0.15.
        m_timeMS += Mathf.FloorToInt(deltaTime * 10000.0f) % 10000;
        if (m_grassEffect > 0.0f)
        {
            value += CalcForce(m_grassEffect, m_timeMS, GRASS_PERIOD) * 0.3f;
        }
        if (m_groundEffect > 0.0f)
        {
            value += CalcForce(m_groundEffect, m_timeMS, GROUND_PERIOD) * 0.3f;
        }
        if (m_impactEffect > 0.0f)
        {
            value += CalcForce(m_impactEffect, m_timeMS, IMPACT_PERIOD) * 1.5f;
        }
        if (m_setRawForce != null)
        {
            // onlyConstEffect discards the summed waves and outputs only the constant force.
            if (onlyConstEffect)
                value = m_constEffect;

            m_setRawForce(Mathf.Clamp(value, -1.0f, 1.0f));
        }
        m_constEffect = 0.0f;
    }

    private static float CalcForce(float force, int time, int period)
    {
        return force * Mathf.Sin(2.0f * Mathf.PI * (float)(time % period) / (float)period);
    }

    private System.Action<float> m_setRawForce;
}
