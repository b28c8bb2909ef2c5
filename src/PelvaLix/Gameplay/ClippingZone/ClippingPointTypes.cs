/*
 * Reports a clipping point to the drift controller once: the first touch while a controller is set
 * runs the enter and stay trigger logic with no collider, marks the info touched and passes it to
 * ClippingPointReaction. ClippingFailGate forwards its trigger entries to the parent found by
 * Capture.
 */
using UnityEngine;

namespace PelvaLix.Gameplay.ClippingZone
{
	public class BaseClippingPoint : BaseClipping
	{
		protected ClippingPointInfo m_info;

		protected bool m_reacted;

		public void SetTouch(bool touch)
		{
			if (m_reacted)
			{
				return;
			}
			if (touch && m_info == null)
			{
				m_info = new ClippingPointInfo();
			}
			// With no drift controller, the info is still created but nothing is marked, so a
			// later touch can still react.
			if ((bool)m_driftController && touch && !m_info.touched)
			{
				OnTriggerEnter(null);
				OnTriggerStay(null);
				m_info.touched = true;
				m_reacted = true;
				m_driftController.ClippingPointReaction(m_info);
			}
		}
	}
	public class ClippingFailGate : MonoBehaviour
	{
		public BaseClipping host;

		public void Capture()
		{
			host = GetComponentInParent<BaseClipping>();
		}

		private void OnTriggerEnter(Collider other)
		{
			host.OnFailGate(other);
		}
	}
	public class ClippingPointInfo
	{
		public float minDistanceFront;

		public float minDistanceRear;

		public float timeEnter;

		public bool touched;

		public float timeDriftPoint;

		public float minSpeed;
	}
}
