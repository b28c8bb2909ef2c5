using System.Collections.Generic;

namespace PrefsModels
{
    // Progress in seasonal events (GamePrefs.eventsData).
    public class GameEventsModel : BasePrefsModel
    {
        private int m_pumpkinsCount;
        private bool m_halloweenComplete;

        // Halloween tracks finished: track id -> pumpkins collected there.
        public Dictionary<int, int> halloweenLocksTracks = new Dictionary<int, int>();

        public int pumpkinsCount
        {
            get { return m_pumpkinsCount; }
            set
            {
                if (m_pumpkinsCount != value)
                {
                    m_pumpkinsCount = value;
                    Save();
                }
            }
        }

        public bool halloweenComplete
        {
            get { return m_halloweenComplete; }
            set
            {
                if (m_halloweenComplete != value)
                {
                    m_halloweenComplete = value;
                    Save();
                }
            }
        }

        protected override bool CompareRecovePrefs(BasePrefsModel reserveModel)
        {
            if (!(reserveModel is GameEventsModel reserve))
            {
                return true;
            }
            return m_pumpkinsCount == reserve.m_pumpkinsCount && m_halloweenComplete == reserve.m_halloweenComplete;
        }
    }
}
