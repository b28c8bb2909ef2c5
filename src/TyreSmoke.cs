using PelvaLix;
using UnityEngine;

// Tyre smoke of a car: the rear wheels smoke while they slide, in the car's smoke colour. The smoke is one shared
// particle system per effect for all cars (ParticlesManager counts its users); each car moves its emitters.
public class TyreSmoke : BaseWheelSmoke
{
    private const float SlideStart = 0.6f;   // slip (ratio + angle volume) from which a tyre smokes
    private const float MaxEmission = 60f;

    private readonly ParticleSystem[] m_particles = new ParticleSystem[2];
    private Car m_car;

    public float emission { get; private set; }

    protected override bool OnEnableHandler()
    {
        m_car = GetComponentInParent<Car>();
        CarResourceProvider resources = CarResourceProvider.instance;
        if (m_car == null || resources == null || resources.wheelSmoke == null)
            return false;
        for (int i = 0; i < m_particles.Length; i++)
            m_particles[i] = ParticlesManager.InstantiateParticleSystem(resources.wheelSmoke, false, true);
        SetSmokeColor(smokeColor, ApplyColor);
        return true;
    }

    protected override void OnDisableHandler()
    {
        for (int i = 0; i < m_particles.Length; i++)
            ParticlesManager.DestroyParticleSystem(ref m_particles[i]);
    }

    protected override void UpdateHandler(float dt)
    {
        float total = 0f;
        for (int i = 0; i < m_particles.Length; i++)
        {
            Wheel wheel = m_car.GetWheel(i == 0 ? WheelIndex.RL : WheelIndex.RR);
            float slide = wheel.enabled && wheel.HasPatch() ? Mathf.Clamp01(wheel.srVol + wheel.saVol - SlideStart) : 0f;
            total += slide;
            ParticleSystem ps = m_particles[i];
            if (ps == null)
                continue;
            ps.transform.position = transform.TransformPoint(new Vector3(i == 0 ? -0.8f : 0.8f, 0.2f, -m_car.bodyBounds.extents.z + 0.5f));
            if (slide > 0f)
                ps.Emit(Mathf.CeilToInt(slide * MaxEmission * dt));
        }
        emission = total / m_particles.Length * MaxEmission;
    }

    // the car's smoke colour on its particles (the shared system takes the colour of the car that sets it last)
    public static void ApplyColor(BaseWheelSmoke smoke)
    {
        TyreSmoke tyres = smoke as TyreSmoke;
        if (tyres == null)
            return;
        foreach (ParticleSystem ps in tyres.m_particles)
        {
            if (ps != null)
            {
                ParticleSystem.MainModule main = ps.main;
                main.startColor = smoke.smokeColor;
            }
        }
    }

    public override void ClearSmoke()
    {
        foreach (ParticleSystem ps in m_particles)
        {
            if (ps != null)
                ps.Clear();
        }
    }
}
