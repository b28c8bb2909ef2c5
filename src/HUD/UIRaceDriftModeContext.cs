/*
 * Drift mode HUD. Activation caches the drift state, the last track's norms and the best-drift
 * record. Each frame shows the time left and a point total that includes the drift in progress,
 * then converts that total into the cup level.
 */
using UnityEngine;
using Binding;

namespace HUD
{
	public class UIRaceDriftModeContext : UIRaceModeContext
	{
		private readonly StringProperty m_record = new StringProperty();
		[SerializeField]
		public UICapsResultContext m_capsResult;

		private DriftRaceModeState m_raceModeState;
		private DB.Meta.RaceResultNorm m_norms;

		protected override void OnActivate()
		{
			base.OnActivate();
			m_raceModeState = States.current as DriftRaceModeState;
			m_norms = UIUtils.GetLastNorms( m_gamePrefs.globals.lastTrackId );
			m_record.value = UIUtils.MakeViewBestDriftPoints( m_gamePrefs.globals.lastTrackId );
			if( m_capsResult && m_norms != null)
			{
				m_capsResult.SetInfo( m_norms, 0 );
			}
			raceDpAction.IsAllowWrongWay = true;
		}
		protected override void Update()
		{
			base.Update();
			UpdateWrongWay();
			SetTimer(m_raceModeState.timeLeft);
			// the banked drifts and the one being driven
			int driftPoints = m_raceModeState.currentDriftPoints + (m_driftController ? m_driftController.pointsAndExtraPoints : 0);
			SetDriftPoints(driftPoints);
			RefreshDriftPointAction(driftPoints);
			if (m_capsResult && m_norms != null)
			{
				var index = m_norms.GetCupIndex((float)driftPoints);
				m_capsResult.cupsLevel.value = index;
			}
		}
	}
}
