/*
 * Plays crash sounds for a car. An impact event with Velocity and Mass parameters plays on each
 * collision entry. A slide event runs while contact continues at speed and fades out when contact
 * ends or the motion turns head-on. Both nodes are created before the base OnEnableHandler, so a
 * failed creation blocks enabling, and colliders on layers in m_exclude are ignored.
 */
using System;
using UnityEngine;

public class FMODCarCollideSound : FMODBaseScript
{
    private const string defaultImpact = "event:/GameEvents/Crash/Impact";
    private const string defaultSlide = "event:/GameEvents/Crash/Slip";

    [SerializeField]
    private SoundsParams m_soundParams;

    [Serializable]
    public class SoundsParams
    {
        public float crashVelocityFactor = 0.08f;

        public float heavyCrashThreshold = 0.8f;
    }

    [SerializeField]
    private LayerMask m_exclude;

    public void GetParamsFrom(CarCollideEffects carCollideEffects)
    {
        m_soundParams = new SoundsParams
        {
            crashVelocityFactor = carCollideEffects.soundParams.crashVelocityFactor,
            heavyCrashThreshold = carCollideEffects.soundParams.heavyCrashThreshold
        };
        // Copies the effect settings and removes layer 11 from the exclusion mask, so collisions
        // on that layer still make sound.
        m_exclude = carCollideEffects.excludeMask & ~(1 << 11);
    }

    private FMODEventNode m_collisionHitNode;
    private FMODEventNode m_collisionSlideNode;
    private FMODEventNode.Parameter m_hitVelocityParam;
    private FMODEventNode.Parameter m_hitMassParam;
    private FMODEventNode.Parameter m_slideVelocityParam;

    protected override bool OnEnableHandler()
    {
        if (CreateNode(ref m_collisionHitNode, defaultImpact, FMODBaseScript.voidSoundEvent))
        {
            m_hitVelocityParam = m_collisionHitNode.RegisterParameter("Velocity");
            m_hitMassParam = m_collisionHitNode.RegisterParameter("Mass");
        }
        if (CreateNode(ref m_collisionSlideNode, defaultSlide, FMODBaseScript.voidSoundEvent))
        {
            m_slideVelocityParam = m_collisionSlideNode.RegisterParameter("Velocity");
        }
        return base.OnEnableHandler();
    }

    private void OnCollisionStay(Collision collInfo)
    {
        if (!isEnabled)
        {
            return;
        }
        if (((1 << collInfo.gameObject.layer & m_exclude) != 0) || collInfo.contactCount == 0)
        {
            return;
        }
        Rigidbody rb = collInfo.rigidbody;
        // Rigidbodies with mass under 30 make no slide sound; static colliders have no rigidbody
        // and pass.
        if (IsSmallObjectCollision(rb))
        {
            return;
        }
        ContactPoint contPoint = collInfo.GetContact(0);
        float relVelLength = collInfo.relativeVelocity.magnitude;
        Vector3 relVelNorm = collInfo.relativeVelocity * (1 / relVelLength);
        bool query = m_collisionSlideNode.IsPlaying();

        // The slide Velocity parameter is updated on every contact frame, even when the slide is
        // about to stop.
        m_slideVelocityParam.SetValue(relVelLength);
        // 1 - |dot| is above 0 unless the relative motion lies exactly along the contact normal.
        // For example, relative velocity (3, 0, 4) against normal (0, 0, 1) gives dot 0.8, so 1 -
        // 0.8 = 0.2 > 0, and speed 5 > 4, so the slide starts.
        if ((1f - Mathf.Clamp01(Mathf.Abs(Vector3.Dot(relVelNorm, contPoint.normal)))) > 0 && relVelLength > 4f)
        {
            if (!query)
            {
                m_collisionSlideNode.Start();
            }
        }
        else
        {
            if (query)
            {
                m_collisionSlideNode.Stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
        }
    }

    private void OnCollisionEnter(Collision collInfo)
    {
        if (!isEnabled)
        {
            return;
        }
        if (((1 << collInfo.gameObject.layer & m_exclude) != 0) || collInfo.contactCount == 0)
        {
            return;
        }
        // Unlike OnCollisionStay, light rigidbodies are not filtered out here.
        ContactPoint contPoint = collInfo.GetContact(0);
        float relVelLength = collInfo.relativeVelocity.magnitude;
        Vector3 relVelNorm = collInfo.relativeVelocity * (1 / relVelLength);
        // The second factor is at least 0.7, so the product is positive whenever relVelLength
        // times crashVelocityFactor is; with the default 0.08, any moving contact plays the
        // impact.
        if (Mathf.Clamp01(relVelLength * m_soundParams.crashVelocityFactor * 3) * Mathf.Clamp(Mathf.Abs(Vector3.Dot(relVelNorm, contPoint.normal)), 0.7f, 1f) > 0f)
        {
            m_hitVelocityParam.SetValue(relVelLength);
            var otherRb = collInfo.rigidbody;
            // A collider without a rigidbody is given mass 99999, so static geometry is treated as
            // a very heavy body.
            m_hitMassParam.SetValue(otherRb == null ? 99999f : otherRb.mass);
            if (!m_collisionHitNode.IsPlaying())
            {
                m_collisionHitNode.Start();
            }
        }
        else
        {
            m_hitVelocityParam.SetValue(0);
        }
    }

    private void OnCollisionExit(Collision collInfo)
    {
        if (!isEnabled)
        {
            return;
        }
        if (m_collisionSlideNode.IsPlaying())
        {
            m_collisionSlideNode.Stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    private bool IsSmallObjectCollision(Rigidbody rb)
    {
        return (rb != null && rb.mass < 30);
    }
}
