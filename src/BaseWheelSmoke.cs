/*
 * Base component for wheel smoke effects. It stores a serialized smoke color that callers can
 * change, and it gives subclasses helpers to spawn a particle prefab attached to this object and
 * to destroy it again.
 */
using UnityEngine;

public class BaseWheelSmoke : CARXBaseScript
{
	#region Fields

	[SerializeField]
	private Color m_smokeColor = Color.white;

	#endregion


	#region Public Properties

	public Color smokeColor => m_smokeColor;

	#endregion


	#region Public Methods

	public void SetSmokeColor(Color color, System.Action<BaseWheelSmoke> callForPS = null)
	{
		m_smokeColor = color;
		callForPS.Call(this);
	}

	public virtual void ClearSmoke()
	{
	}

	#endregion


	#region Protected Methods

	/// <summary>
	/// The instance is parented here with zero local offset, identity rotation and unit scale, so
	/// it follows the wheel exactly.
	/// </summary>
	protected ParticleSystem InstantiateParticleSystem(ParticleSystem prefab)
	{
		var particles = Instantiate(prefab);
		particles.transform.parent = transform;
		particles.transform.localPosition = Vector3.zero;
		particles.transform.localRotation = Quaternion.identity;
		particles.transform.localScale = Vector3.one;

		return particles;
	}

	protected void DestroyParticleSystem(ref ParticleSystem particleSystem)
	{
		if (particleSystem)
		{
			Destroy(particleSystem.gameObject);
			particleSystem = null;
		}
	}

	#endregion
}
