/*
 * Static pool of particle systems keyed by prefab. Callers either get a fresh instance or share
 * one instance per prefab that carries a usage count. DestroyParticleSystem decrements that count
 * and destroys the shared object only when the count reaches zero; instances that are not pooled
 * are destroyed directly.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ParticlesManager
{
	#region ParticlesManager: Nested types.

	private class SharedParticleInstance
	{
		public ParticleSystem particleSystem;
		public int usageCount;
	}

	#endregion

	#region ParticlesManager: private fields.

	private static readonly Dictionary<ParticleSystem, SharedParticleInstance> m_sharedParticleInstances =
		new Dictionary<ParticleSystem, SharedParticleInstance>();

	#endregion

	#region ParticlesManager: public static methods.

	public static ParticleSystem InstantiateParticleSystem(ParticleSystem reference, bool needUniqueInstance, bool initCollision)
	{
		if (needUniqueInstance)
		{
			return CreateParticleInstance(reference, initCollision);
		}

		SharedParticleInstance sharedInstance;
		if (m_sharedParticleInstances.ContainsKey(reference))
		{
			// Only the caller that creates the shared instance decides initCollision; later
			// callers get that object as it already is.
			sharedInstance = m_sharedParticleInstances[reference];

			// If the shared object was destroyed elsewhere, Unity's null comparison is true here,
			// so the object is recreated and the count restarts.
			if (sharedInstance.particleSystem == null)
			{
				sharedInstance.particleSystem = CreateParticleInstance(reference, initCollision);
				sharedInstance.usageCount = 0;
			}
		}
		else
		{
			sharedInstance = new SharedParticleInstance
			{
				particleSystem = CreateParticleInstance(reference, initCollision),
				usageCount = 0
			};

			m_sharedParticleInstances.Add(reference, sharedInstance);
		}

		sharedInstance.usageCount++;

		return sharedInstance.particleSystem;
	}



	private static ParticleSystem CreateParticleInstance(ParticleSystem reference, bool initCollision)
	{
		var lastPs = Object.Instantiate(reference);
		lastPs.transform.localPosition = Vector3.zero;
		lastPs.transform.localRotation = Quaternion.identity;
		lastPs.transform.localScale = Vector3.one;

		if(initCollision)
			InitCollisionModule(lastPs);
		return lastPs;
	}

	private static void InitCollisionModule(ParticleSystem particleSystem)
	{
		// The collision module is a view onto the system, so setting fields on this local changes
		// the particle system. The mask 1 << 23 limits collisions to layer 23.
		var collision = particleSystem.collision;
		collision.enabled = true;
		collision.enableDynamicColliders = true;
		collision.maxCollisionShapes = 4;
		collision.mode = ParticleSystemCollisionMode.Collision3D;
		collision.quality = ParticleSystemCollisionQuality.Low;
		collision.type = ParticleSystemCollisionType.World;
		collision.collidesWith = 1 << 23;
	}


	public static void DestroyParticleSystem(ref ParticleSystem particleSystem)
	{
		// The loop returns right after removing an entry, so the enumeration never continues over
		// the changed dictionary.
		foreach (var kvpInstance in m_sharedParticleInstances)
		{
			if (kvpInstance.Value.particleSystem == particleSystem)
			{
				kvpInstance.Value.usageCount--;
				if (kvpInstance.Value.usageCount == 0)
				{
					Object.Destroy(kvpInstance.Value.particleSystem.gameObject);
					m_sharedParticleInstances.Remove(kvpInstance.Key);
				}

				particleSystem = null;
				return;
			}
		}

		if (particleSystem != null)
		{
			Object.Destroy(particleSystem.gameObject);
			particleSystem = null;
		}
	}

	#endregion
}
