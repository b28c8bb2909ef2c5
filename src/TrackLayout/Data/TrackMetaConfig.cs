using System;
using System.Collections.Generic;
using TrackLayout.Behaviours;
using UnityEngine;

namespace TrackLayout.Data
{
    // A layout of a track scene for some race modes (XDS sector sets, the Halloween pumpkin run): its name, the
    // layout data (Resources/<layout>.json, by default the scene's own layout Resources/Tracks/<scene>.json), and
    // the rewards per mode.
    [Serializable]
    public class TrackMetaConfig
    {
        public string name = "";
        public string scene = "";
        public string configuration = "Default";
        public List<RaceMode> modes = new List<RaceMode>();
        public string layout = "";
        public List<RewardNode> rewards = new List<RewardNode>();

        [NonSerialized]
        private TrackLayoutData m_data;

        public TrackLayoutData data
        {
            get
            {
                if (m_data == null)
                {
                    string path = string.IsNullOrEmpty(layout) ? TrackLayoutController.LayoutsFolder + scene : layout;
                    TextAsset asset = Resources.Load<TextAsset>(path);
                    if (asset != null)
                        m_data = JsonUtility.FromJson<TrackLayoutData>(asset.text);
                    else
                        GameLog.Print(AlertLevel.Error, "Tracks", "no layout " + path + " for the configuration " + name);
                }
                return m_data;
            }
        }

        public string GetLocalizedName()
        {
            return LocalizationService.Localize(name);
        }

        public bool IsFor(RaceMode mode)
        {
            return modes != null && modes.Contains(mode);
        }

        public IEnumerable<RewardNode> GetRewardListFor(RaceMode mode)
        {
            var list = new List<RewardNode>();
            if (rewards != null)
            {
                foreach (RewardNode reward in rewards)
                {
                    if (reward != null && reward.mode == mode)
                        list.Add(reward);
                }
            }
            list.Sort((a, b) => a.value.CompareTo(b.value));
            return list;
        }

        // Key of the player's best results of this configuration in a mode (GameStatsModel.xdsRaceTop).
        public string EncodeName(RaceMode mode, string sceneName)
        {
            return sceneName + "/" + configuration + "/" + name + "/" + mode;
        }
    }
}
