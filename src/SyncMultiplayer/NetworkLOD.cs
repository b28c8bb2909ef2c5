/*
 * Spreads network quality decisions for remote cars over frames. Each Update checks exactly one
 * player, in round-robin order, and sets that car's networkQuality from its squared distance to
 * the main camera.
 */
using UnityEngine;

namespace SyncMultiplayer
{
	public class NetworkLOD
	{
		private NetworkGame m_host;

		private int m_current;

		public NetworkLOD(NetworkGame host)
		{
			m_host = host;
		}

		public void Update()
		{
			var players = m_host.Players;
			if (players.Count == 0) 
				return;

			// Wraps the index, including when the player list has shrunk since the last frame.
			if (m_current >= players.Count)
				m_current = 0;

			UpdatePlayer(players[m_current++]);
		}

		private void UpdatePlayer(NetworkPlayer player)
		{
			if (player.IsLocal)
				return;

			var car = player.userCar;
			if (car == null || !car.gameObject.activeSelf) 
				return;

			var camera = Camera.main;
			if (camera == null) 
				return;

			var sqrDistance = (car.getRigidbody.position - camera.transform.position).sqrMagnitude;

			// Squared thresholds: beyond 200 units quality drops to 0.5, and beyond 300 units it
			// drops to 0.
			var mid = sqrDistance > 40000.0f;
			var far = sqrDistance > 90000.0f;
			var maxState = car.carX;

			if (far) {
				car.networkQuality = 0.0f;
				return;
			}

			if (mid) {
				car.networkQuality = 0.5f;
				return;
			}

			car.networkQuality = 1.0f;
		}
	}
}
