using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace TrackLayout.Data
{
    // The track configurations of every track scene (Resources/TrackMetaDB.json: {"configs": [TrackMetaConfig...]}).
    public static class TrackMetaDB
    {
        private const string RESOURCE = "TrackMetaDB";

        private class File
        {
            public List<TrackMetaConfig> configs = new List<TrackMetaConfig>();
        }

        private static List<TrackMetaConfig> s_configs;

        public static List<TrackMetaConfig> configs
        {
            get
            {
                if (s_configs == null)
                    s_configs = Load();
                return s_configs;
            }
        }

        // The configurations of a scene for a mode, in file order.
        public static List<TrackMetaConfig> GetConfigList(string scene, RaceMode mode)
        {
            return configs.FindAll(c => c.scene == scene && c.IsFor(mode));
        }

        // The configuration of a scene's track configuration ("Default", "Reversed") for a mode; null when none.
        public static TrackMetaConfig GetConfig(string scene, string configuration, RaceMode mode)
        {
            return configs.Find(c => c.scene == scene && c.configuration == configuration && c.IsFor(mode));
        }

        // Reads the file again (tests, data changes).
        public static void Reload()
        {
            s_configs = null;
        }

        private static List<TrackMetaConfig> Load()
        {
            TextAsset asset = Resources.Load<TextAsset>(RESOURCE);
            if (asset == null)
                return new List<TrackMetaConfig>();
            try
            {
                File file = JSON.Parse<File>(asset.text);
                return file != null && file.configs != null ? file.configs.FindAll(c => c != null) : new List<TrackMetaConfig>();
            }
            catch (Exception e)
            {
                GameLog.Print(AlertLevel.Error, "Tracks", RESOURCE + " is not readable: " + e.Message);
                return new List<TrackMetaConfig>();
            }
        }
    }
}
