/*
 * Race result kept as one signed number: points are stored as they are, and times are stored
 * negated, so sorting on one value works for both. Each constructor sets the display string and
 * finish flag, then calls PostConstruction to push unfinished results down. The XDS constructor
 * and CombineWithSecondTandemRace also build per-sector details as JSON under key "rd".
 * ValidatedRoomResult pairs a result with its player for ranking.
 */
using System;
using System.Collections.Generic;
using PelvaLix;
using PelvaLix.Gameplay.ClippingZone;
using SimpleJSON;
using PlayerId = GameOverlay.PlayerId;

namespace SyncMultiplayer
{
	public class SubroomInfoRaceResult
	{
		public bool isFinished;
		public DisqualifyReason disqualifyReason;
		/// <summary>
		/// Positive or zero means points, negative means a negated time. For example, 300 points
		/// stores 300, and a time of 12.5 stores -12.5.
		/// </summary>
		[JsonSerialize]
		private float m_tag;
		public float sortOrder
		{
			get { return m_tag; }
		}
		public float time
		{
			// Reads 0 for point results. An unfinished time result stored as float.MinValue reads
			// back as float.MaxValue.
			get { return m_tag > 0 ? 0 : -m_tag; }
		}
		public float points
		{
			get { return m_tag < 0 ? 0 : m_tag; }
		}
		public string asString = "";
		public Dictionary<string, string> detailedResult;

		public SubroomInfoRaceResult()
		{}
		
		public SubroomInfoRaceResult(int points, bool isFinished, DisqualifyReason reason = DisqualifyReason.Unknown)
		{
			m_tag = points;
			asString = points.ToString();
			this.isFinished = isFinished;
			disqualifyReason = reason;
			PostConstruction();
		}

		/// <summary>
		/// For example, 120 and 80 give a tag of 200 and the text "120 - 80 (200)".
		/// </summary>
		public SubroomInfoRaceResult(int firstRacePoints, int secondRacePoints, bool isFinished, DisqualifyReason reason = DisqualifyReason.Unknown)
		{
			m_tag = firstRacePoints + secondRacePoints;
			asString = string.Format("{0} - {1} ({2})", firstRacePoints, secondRacePoints, firstRacePoints + secondRacePoints);
			this.isFinished = isFinished;
			disqualifyReason = reason;
			PostConstruction();
		}

		public SubroomInfoRaceResult(float time, bool isFinished, DisqualifyReason reason = DisqualifyReason.Unknown)
		{
			m_tag = -time;
			asString = UIUtils.TimeToMSMString(time);
			this.isFinished = isFinished;
			disqualifyReason = reason;
			PostConstruction(true);
		}

		public SubroomInfoRaceResult(DriftControllerXDS xds, bool isFinished, DisqualifyReason reason, bool lead)
		{
			m_tag = xds.score;
			// asString is built before PostConstruction, so an unfinished result keeps its score
			// text while its sort value drops to 0.
			asString = DriftControllerXDS.ConvertScoresToResultString(m_tag);
			this.isFinished = isFinished;
			disqualifyReason = reason;

			int sclen = xds.sectors.Length;
			detailedResult = new Dictionary<string, string>();
			XDSResultDatails xds_details = new XDSResultDatails();

			if (lead)
			{
				xds_details.tl = DriftControllerXDS.ConvertScoresToResultString(xds.score);
			}
			else
			{
				xds_details.tc = DriftControllerXDS.ConvertScoresToResultString(xds.score);
			}

			// Covers every sector except the last. The lead fills l and tl, the chaser fills c and
			// tc. z gets one entry per clipping object in that sector, 1 when activated and 0
			// otherwise.
			for (var sci = 0; sci < sclen - 1; ++sci)
			{
				XDSResultDatails.Sector s = new XDSResultDatails.Sector();
				xds_details.s.Add(s);
				var sc = xds.sectors[sci];
				float scScore = sc.GetFinalScores();

				if (lead)
				{
					s.l = DriftControllerXDS.ConvertScoresToResultString(scScore);
				}
				else
				{
					s.c = DriftControllerXDS.ConvertScoresToResultString(scScore);
				}
				s.b = sc.info.isblank ? 1 : 0;

				foreach(var it in xds.clippingObjects)
				{
					if ((it != null) && (it.sector == sci))
					{
						s.z.Add(it.state == BaseClipping.State.Activated ? 1 : 0);
					}
				}
			}

			detailedResult["rd"] = JSON.Serialize(xds_details);
			PostConstruction();
		}

		/// <summary>
		/// Per-run XDS detail. tl and tc are the lead and chase totals, and s holds one entry per
		/// sector.
		/// </summary>
		[Serializable]
		public class XDSResultDatails
		{
			[Serializable]
			public class Sector
			{
				public int b;
				public string l;
				public string c;
				public List<int> z = new List<int>();
			}
			public string tl;
			public string tc;
			public List<Sector> s = new List<Sector>();
		}

		/// <summary>
		/// Builds a new result and leaves this one as it was. The total is this result's points,
		/// with negatives clamped to 0, plus the new leg's score. The details dictionary is copied
		/// and "rd" is parsed back, so the second leg fills the other role's fields of the same
		/// sectors. Its clipping flags are appended after the first leg's in each z list.
		/// </summary>
		public SubroomInfoRaceResult CombineWithSecondTandemRace(DriftControllerXDS xds, bool isFinished, DisqualifyReason reason, bool lead)
		{
			var tmp_score = xds.score;
			var res = new SubroomInfoRaceResult();
			res.m_tag = points + tmp_score;
			res.asString = DriftControllerXDS.ConvertScoresToResultString(res.points);
			res.isFinished = isFinished;
			res.disqualifyReason = reason;
			res.detailedResult = detailedResult == null ? (new Dictionary<string, string>()) : new Dictionary<string, string>(detailedResult);
			XDSResultDatails xds_details = null;
			if (res.detailedResult.TryGetValue("rd", out var xds_details_str))
			{
				 xds_details = JSON.Parse<XDSResultDatails>(xds_details_str);
			}
			else
			{
				xds_details = new XDSResultDatails();
			}

			if (lead)
			{
				xds_details.tl = DriftControllerXDS.ConvertScoresToResultString(xds.score);
			}
			else
			{
				xds_details.tc = DriftControllerXDS.ConvertScoresToResultString(xds.score);
			}

			int sclen = xds.sectors.Length;
			for (var sci = 0; sci < sclen - 1; ++sci)
			{
				XDSResultDatails.Sector s;
				// Sectors from the first leg are reused by index. Any beyond them are added fresh.
				if (sci < xds_details.s.Count)
				{
					s = xds_details.s[sci];
				}
				else
				{
					s = new XDSResultDatails.Sector();
					xds_details.s.Add(s);
				}
				var sc = xds.sectors[sci];
				float scScore = sc.GetFinalScores();

				if (lead)
				{
					s.l = DriftControllerXDS.ConvertScoresToResultString(scScore);
				}
				else
				{
					s.c = DriftControllerXDS.ConvertScoresToResultString(scScore);
				}
				s.b = sc.info.isblank ? 1 : 0;

				foreach(var it in xds.clippingObjects)
				{
					if ((it != null) && (it.sector == sci))
					{
						s.z.Add(it.state == BaseClipping.State.Activated ? 1 : 0);
					}
				}
			}

			res.detailedResult["rd"] = JSON.Serialize(xds_details);
			res.PostConstruction();
			return res;
		}

		/// <summary>
		/// Unfinished results get the lowest sort value: float.MinValue for times, so they rank
		/// after every real time, and 0 for points.
		/// </summary>
		public void PostConstruction(bool reversed = false)
		{
			if (!isFinished)
			{
				m_tag = reversed ? float.MinValue : 0;
			}
		}
	}

	public class ValidatedRoomResult
	{
		public SubroomInfoRaceResult result;
		public PlayerId playerId;

		public ValidatedRoomResult(PlayerId playerId, SubroomInfoRaceResult result)
		{
			this.result = result;
			this.playerId = playerId;
		}
	}
}
