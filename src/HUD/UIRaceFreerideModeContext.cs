/*
 * Freeride and dyno HUD: each frame shows the current lap time instead of a countdown, plus the
 * banked drift points.
 */
namespace HUD
{
	public class UIRaceFreerideModeContext : UIRaceModeContext
	{
		private DriftRaceModeState m_state;
		protected override void OnActivate()
		{
			base.OnActivate();
			m_state = States.current as DriftRaceModeState;
		}

		protected override void Update()
		{
			base.Update();
			SetTimer(m_state.currentLapTime);
			SetDriftPoints(m_state.currentDriftPoints);
			RefreshDriftPointAction(m_state.currentDriftPoints);
		}
	}
}
