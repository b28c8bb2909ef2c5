/*
 * Exhaust smoke driven by engine power. On enable it spawns one particle system per exhaust point
 * from the resource provider's prefab and caches the inverse of the car's maximum power. Each
 * update it moves the current power toward the engine's power, then blends color, emission rate
 * and start speed between the low-power and high-power settings. Disabling destroys the spawned
 * systems.
 */
using PelvaLix;
using UnityEngine;

/// <inheritdoc />
/// <summary>
/// Attach this script into your car for exhaust smoke
/// </summary>
[AddComponentMenu("Car/ExhaustSmoke")]
public class ExhaustSmoke : CARXBaseScript
{
	#region ExhaustSmoke: public fields.

	[Header("Visual parameters")] 
	public Color lowPowerSmokeColor = Color.gray;
	public Color highPowerSmokeColor = Color.black;

	public float lowPowerEmissionRate = 10.0f;
	public float highPowerEmissionRate = 100.0f;
	
	public float lowPowerStartSpeed = 1.0f;
	public float highPowerStartSpeed = 2.0f;
	#endregion

	#region ExhaustSmoke: private fields.

	[SerializeField]
	private Transform[] m_exhaustPoints = null;

	private ParticleSystem[] m_particles = null;

	private Car m_car = null;

	private float m_maxPowerInv;
	private float m_currentPower;
	#endregion

	#region ExhaustSmoke: CARXBaseScript methods implementation.

	protected override bool OnEnableHandler()
	{
		// The car is found once and cached. Without a Car among the parents, the component refuses
		// to enable.
		if (!m_car)
		{
			m_car = GetComponentInParent<Car>();
			if (!m_car) return false;
		}

		// With no provider instance, no particles are created but enabling still succeeds.
		// UpdateHandler then skips the particle loop because m_particles stays null.
		if (CarResourceProvider.instance)
		{
			CarResourceProvider cr = CarResourceProvider.instance;

			if (!cr.exhaustSmoke)
				return false;

			m_particles = new ParticleSystem[m_exhaustPoints.Length];
			for (int i = 0; i < m_exhaustPoints.Length; i++)
			{
				m_particles[i] = CreateParticles(cr.exhaustSmoke, m_exhaustPoints[i]);
				m_particles[i].Play();
			}
		}

		m_car.CalcMaxPowerMaxTorque(out var power, out var _, out var _, out var _);
		m_maxPowerInv = 1.0f / power;

		return true;
	}

	protected override void OnDisableHandler()
	{
		if (m_particles != null)
			for (int i = 0; i < m_particles.Length; i++)
				DestroyParticles(ref m_particles[i]);

		m_particles = null;
	}

	protected override void UpdateHandler(float dt)
	{
		var targetPower = m_car.engineCurPower;
		// Power moves at most 1000 units per second toward the target. At dt 0.02 it changes by up
		// to 20 per frame, so throttle jumps fade in.
		m_currentPower = Mathf.MoveTowards(m_currentPower, targetPower, dt * 1000.0f);
		
		// Clamping to 0..1 means power above the computed maximum simply uses the high-power
		// settings.
		var powerFraction = Mathf.Clamp01(m_currentPower * m_maxPowerInv);
		var smokeColor = Color.Lerp(lowPowerSmokeColor, highPowerSmokeColor, powerFraction);
		var emissionRate = Mathf.Lerp(lowPowerEmissionRate, highPowerEmissionRate, powerFraction);
		var startSpeed = Mathf.Lerp(lowPowerStartSpeed, highPowerStartSpeed, powerFraction);

		if (m_particles == null)
			return;
		
		for (int i = 0, count = m_particles.Length; i < count; i++)
		{
			var ps = m_particles[i];
			ps.startColor = smokeColor;
			ps.emissionRate = emissionRate;
			ps.startSpeed = startSpeed;
		}
	}
	#endregion

	#region ExhaustSmoke: Private methods.

	private static ParticleSystem CreateParticles(ParticleSystem prefab, Transform parent)
	{
		var ps = Instantiate(prefab);
		ps.transform.parent = parent;
		ps.transform.localPosition = Vector3.zero;
		ps.transform.localRotation = Quaternion.identity;

		return ps;
	}

	private static void DestroyParticles(ref ParticleSystem ps)
	{
		if (ps)
		{
			Destroy(ps.gameObject);
			ps = null;
		}
	}
	#endregion
}
