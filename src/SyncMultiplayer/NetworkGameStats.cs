/*
 * Accumulates the local player's session totals: all points, best single drift, xp, per-mode
 * challenge tries and wins, and idle time. Clear resets every value and restarts the session clock
 * from Time.unscaledTime. SendUserActiveSignal is meant to be called on each piece of player
 * input, so that any gap longer than the idle threshold adds to badTime.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace SyncMultiplayer
{
	public class NetworkGameStats
	{
		/// <summary>
		/// Seconds of inactivity tolerated before the excess starts counting toward badTime.
		/// </summary>
		public const float USER_ACTIVITY_IDLE_TIME = 10.0f;
		public class SubroomStat
		{
			public SubroomMode mode;
			public int tryCount;
			public int winCount;
		}

		/// <summary>
		/// One entry per mode, created lazily by IncSubroomStat and emptied by Clear.
		/// </summary>
		private Dictionary<SubroomMode, SubroomStat> m_subrumsStats = new Dictionary<SubroomMode, SubroomStat>();
		private float m_LastUserActivity;

		public float gameStart;
		//Время совершения алкакзабора, в секундах
		public float badTime;

		private ObscuredInt m_pointsAll;
		private ObscuredInt m_pointsPerDrift;
		private ObscuredInt m_xp;
		private ObscuredInt m_challengesCount;

		public int pointsAll
		{
			get { return m_pointsAll; }
			set { m_pointsAll = value; }
		}

		public int pointsPerDrift
		{
			get { return m_pointsPerDrift; }
			set { m_pointsPerDrift = value; }
		}

		public int xp
		{
			get { return m_xp; }
			set { m_xp = value; }
		}

		public int challengesCount
		{
			get { return m_challengesCount; }
			private set { m_challengesCount = value; }
		}		

		public NetworkGameStats()
		{
			Clear();
		}

		public void Clear()
		{
			// Unscaled time keeps pauses or time scaling from changing the measured durations.
			gameStart = Time.unscaledTime;
			this.m_LastUserActivity = this.gameStart;
			badTime = 0.0f;
			pointsAll = 0;
			pointsPerDrift = 0;
			xp = 0;
			challengesCount = 0;
			m_subrumsStats.Clear();
		}

		public ICollection<SubroomStat> GetSubroomStats()
		{
			// Returns the dictionary's live value collection, which reflects later IncSubroomStat
			// and Clear calls.
			return m_subrumsStats.Values;
		}

		public void IncSubroomStat(SubroomMode mode, bool win)
		{
			SubroomStat stat;
			if (!m_subrumsStats.TryGetValue(mode, out stat))
			{
				stat = new SubroomStat
				{
					mode = mode
				};
				m_subrumsStats.Add(mode, stat);
			}

			++stat.tryCount;

			if (win)
				++stat.winCount;

			// Every attempt counts as a challenge, whether it was won or not.
			++challengesCount;
		}

		//Вызывать при получении данных о действиях игрока
		public void SendUserActiveSignal()
		{
			// Example: last activity at 100 s and a signal at 125 s gives a gap of 25 > 10, so
			// badTime grows by 15. A gap of 8 s adds nothing.
			if (Time.unscaledTime - this.m_LastUserActivity > USER_ACTIVITY_IDLE_TIME)
			{
				this.badTime += Time.unscaledTime - this.m_LastUserActivity - USER_ACTIVITY_IDLE_TIME;
			}

			this.m_LastUserActivity = Time.unscaledTime;
		}
	}
}
