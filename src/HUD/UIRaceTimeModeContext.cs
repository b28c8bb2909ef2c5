/*
 * Feeds the time-attack HUD. On activation it takes the current race state as
 * TimeAttackRaceModeState and loads the medal norms and best lap for the last track. Every frame
 * it pushes the remaining time, current lap time, penalty and a cup level for the lap so far.
 */
using Binding;
using DB;
using UnityEngine;

namespace HUD
{
    public class UIRaceTimeModeContext : UIRaceModeContext
    {
        [SerializeField] public UICapsResultContext m_capsResult;

        private readonly StringProperty m_record = new StringProperty();
        private readonly StringProperty m_time = new StringProperty();
        private readonly StringProperty m_penalty = new StringProperty();
        private readonly BoolProperty m_isPenaltyGrowing = new BoolProperty();

        private TimeAttackRaceModeState m_raceModeState;
        private DB.Meta.RaceResultNorm m_norms;

        protected override void OnActivate()
        {
            base.OnActivate();
            
            m_raceModeState = States.current as TimeAttackRaceModeState;
            
            m_norms = UIUtils.GetLastNorms(m_gamePrefs.globals.lastTrackId);
            
            DB.Meta.RaceResult raceResult = UIUtils.GetRaceResult(m_gamePrefs.globals.lastTrackId, RaceMode.TimeAttack);
            if (raceResult != null)
            {
                // The record text is set only when a stored result exists for this track in time
                // attack.
                m_record.value = UIUtils.TimeToMSMString(raceResult.GetBestLapTime());
            }

            if (m_capsResult && m_norms != null)
            {
                // The cup display starts at level 0.
                m_capsResult.SetInfo(m_norms, 0);
                m_capsResult.cupsLevel.value = 0;
            }
        }

        protected override void Update()
        {
            base.Update();

            UpdateWrongWay();
            
            SetTimer(m_raceModeState.timeLeft);

            m_time.value = UIUtils.TimeToMSMString(m_raceModeState.currentLapTime);
            
            if (m_capsResult && m_norms != null)
            {
                if (m_raceModeState.currentLapTime.HasValue)
                {
                    // Penalty time is added to the lap time before comparing. Each threshold the
                    // time is slower than raises the level, and later checks override earlier
                    // ones. With gold 60, silver 70 and bronze 80, a time of 75 gives level 2, a
                    // time of 59 gives 0, and a time of 85 gives 3.
                    float time = m_raceModeState.currentLapTime.Value + m_raceModeState.currentPenaltyTime.Value;
                    int bestNormTimeId = 0; 
                    if (m_norms.GetGoldTime() < time)
                    {
                        bestNormTimeId = 1;
                    }
                    if (m_norms.GetSilverTime() < time)
                    {
                        bestNormTimeId = 2;
                    }
                    if (m_norms.GetBronzeTime() < time)
                    {
                        bestNormTimeId = 3;
                    }
                    m_capsResult.cupsLevel.value = bestNormTimeId;
                }
            }
            
            m_isPenaltyGrowing.value = m_raceModeState.isPenaltyGrowing;
            m_penalty.value = UIUtils.TimeToMSMString(m_raceModeState.currentPenaltyTime);
        }
    }
}
