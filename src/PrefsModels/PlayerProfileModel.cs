/*
 * Exposes the player's name and id from the overlay and the experience stored in global prefs, and
 * derives the level from the game settings' experience table. Start must run before the level data
 * is used: it resolves dependencies, loads the table, subscribes to experience changes and
 * computes the first level. The Load, Save, Restore and MakeBackup overrides are empty, so
 * experience is persisted only through global prefs.
 */
using DB;
using DB.Meta;
using DI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace PrefsModels
{
    public class PlayerProfileModel : BasePrefsModel
    {
        public string name
        {
            get
            {
                return GameOverlay.Overlay.instance.player.nickName;
            }
        }

        public int exp
        {
            get
            {
                return m_prefs.globals.playerExp;
            }
            set
            {
                m_prefs.globals.playerExp = value;
            }
        }

        public GameOverlay.PlayerId id
        {
            get
            {
                return GameOverlay.Overlay.playerId;
            }
        }

        /// <summary>
        /// Called after the level has been recomputed for an experience change.
        /// </summary>
        public Action onPlayerExpChanged;
        public int nextLevelExp { get { return m_nextLevelExp; } }
        public int prevLevelExp { get { return m_prevLevelExp; } }
        public int level { get { return m_level; } }

        private GamePrefs m_prefs;
        private BaseModel m_base;
        private ReadOnlyCollection<int> m_expTableList;
        private int m_nextLevelExp = 0;
        private int m_prevLevelExp = 0;

        /// <summary>
        /// Starts at 0, so the first UpdatePlayerLevel with a level of 1 or more fills the
        /// thresholds. A level of 0 matches this value and leaves them at 0.
        /// </summary>
        private int m_prevLevel = 0;
        private int m_level;

        public override void Start ()
        {
            m_prefs = DependencyInjector.Resolve<GamePrefs>();
            m_base = DependencyInjector.Resolve<BaseModel>();
            m_expTableList = m_base.GetSingle<GlobalGameSettings>().expTableList;

            m_prefs.globals.PlayerExpChanged += () =>
            {
                UpdatePlayerLevel();
                onPlayerExpChanged.Call();
            };

            UpdatePlayerLevel();
        }

        public override void Load () { }
        public override void Save () { }
        public override void Restore (string date) { }
        public override void MakeBackup (string date) { }

        protected override bool CompareRecovePrefs(BasePrefsModel reserveModel)
        {
            PlayerProfileModel other = reserveModel as PlayerProfileModel;
            if (other == null)
            {
                return true;
            }

            // Level must be at least the reserve's level and experience must be exactly equal.
            return level >= other.level && exp == other.exp;
        }

        public void UnlockNewLevelFeatures()
        {
            int lastLevel = level;
            // With lastLevelNotify 3 and level 5, the minimum is 3, which differs from 5, so 5 is
            // stored. If lastLevelNotify is already 5 or more, it returns early.
            int localLevel = Mathf.Min(m_prefs.globals.lastLevelNotify, level);
            if (lastLevel == localLevel)
            {
                return;
            }

            if (GameOverlay.Overlay.instance.IsDLCInstalled(GameOverlay.DLCCode.FreeContent))
            {
                return;
            }

            if (States.current as BaseGameState == null)
            {
                return;
            }

            // Only reached with no free-content DLC and a current state that is a BaseGameState.
            m_prefs.globals.lastLevelNotify = lastLevel;

            m_prefs.globals.Save();
        }

        private void UpdatePlayerLevel()
        {
            m_level = GetLevel();

            if (m_level == m_prevLevel)
            {
                return;
            }

            StatsManager.TrySetMaxStat(StatsManager.EStats.ProfileLevel, m_level);
            ActivityFeedService.ProcessStory(ActivityFeedService.StoryType.LevelUnlocked, m_level);

            m_prevLevel = m_level;
            // Below the table's end, next is table[level] and prev is table[level - 1]. At the end
            // both are the last entry. For the table {0, 100, 250}: exp 120 gives level 2, next
            // 250 and prev 100; exp 300 gives level 3 with both 250.
            m_nextLevelExp = m_level == m_expTableList.Count ? m_expTableList[m_expTableList.Count - 1] :  m_expTableList[m_level];
            m_prevLevelExp = m_level == m_expTableList.Count ? m_expTableList[m_expTableList.Count - 1] :  m_expTableList[m_level - 1];
        }

        /// <summary>
        /// Returns the index of the first table entry greater than the experience, or the table's
        /// length when none is greater, and 1 when there is no table.
        /// </summary>
        private int GetLevel ()
        {
            if (m_expTableList == null)
            {
                return 1;
            }

            int playerExp = exp;

            for (int i = 0; i < m_expTableList.Count; ++i)
            {
                if (m_expTableList[i] > playerExp)
                {
                    return i;
                }
            }

            return m_expTableList.Count;
        }
    }
}
