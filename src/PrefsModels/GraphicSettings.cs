/*
 * Holds the graphics preferences as integer levels with built-in defaults, and calls Save only
 * when a property setter actually changes a value. On construction it reads the display's
 * supported resolutions into a deduplicated, sorted list and starts both stored resolutions at the
 * main display's system size. The resolution property reads and writes whichever of the windowed
 * or fullscreen resolutions matches the current fullscreen flag. When both change, set fullscreen
 * first, or the new size lands in the other slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections.ObjectModel;

namespace PrefsModels
{

    public class GraphicSettings : BasePrefsModel
    {

        private int m_antiAliasing = 1;
        private int m_volumetricFog = 1;
        private int m_ao = 2;
        private int m_shadows = 2;
        private int m_motionBlur = 2;
        private int m_bloom = 2;
        private int m_lod = 2;
        private int m_textureQuality = 2;
        private int m_anisoLevel = 2;
        private int m_qualityLevel = 2;
        /// <summary>
        /// Only 0 selects the windowed resolution in the resolution property; any other value
        /// selects the fullscreen one.
        /// </summary>
        private int m_fullscreen = 1;
        private int m_vSync = 1;
        private int m_smokeLevel = 2;

        /// <summary>
        /// Null only until the constructor fills both fields from Display.main.
        /// </summary>
        private ResolutionInfo m_windowedResolution = null;
        private ResolutionInfo m_fullscreenResolution = null;
        /// <summary>
        /// The field is readonly but its contents are rebuilt by LoadSupportedResolutionList, and
        /// callers only ever get a read-only view of it.
        /// </summary>
        private readonly List<ResolutionInfo> m_supportedResolutionList = new List<ResolutionInfo>();


        /// <summary>
        /// A width and height pair compared by value; the private setters keep it unchanged after
        /// construction.
        /// </summary>
        public class ResolutionInfo
        {
            public int width { get; private set; }
            public int height { get; private set; }

            /// <summary>
            /// Leaves width and height at 0.
            /// </summary>
            public ResolutionInfo()
            {
            }

            public ResolutionInfo(int w, int h)
            {
                width = w;
                height = h;
            }

            public ResolutionInfo(Resolution resolution)
            {
                width = resolution.width;
                height = resolution.height;
            }

            /// <summary>
            /// Returns false for null and for any object that is not a ResolutionInfo, including a
            /// Unity Resolution of the same size.
            /// </summary>
            public override bool Equals(System.Object prm)
            {
                if (prm == null)
                {
                    return false;
                }

                var other = prm as ResolutionInfo;
                if (other == null)
                {
                    return false;
                }

                return width == other.width && height == other.height;
            }

            public bool Equals(ResolutionInfo prm)
            {
                if (prm == null)
                {
                    return false;
                }

                return width == prm.width && height == prm.height;
            }

            public override int GetHashCode()
            {
                // Equal pairs always hash alike because only the sum is used: 1920 x 1080 gives
                // 3000 << 16 = 196608000, and 1080 x 1920 gives the same hash while Equals still
                // tells them apart.
                return ((width + height) << 16);
            }

            public override String ToString()
            {
                // Produces text such as "1920 x 1080".
                return String.Format("{0} x {1}", width, height);
            }
        }

        public GraphicSettings()
        {
            // The list is filled before the two resolutions are set; the system size is not
            // checked against it.
            LoadSupportedResolutionList();
            m_windowedResolution = new ResolutionInfo(Display.main.systemWidth, Display.main.systemHeight);
            m_fullscreenResolution = new ResolutionInfo(Display.main.systemWidth, Display.main.systemHeight);
        }
        private void LoadSupportedResolutionList()
        {
            m_supportedResolutionList.Clear();
            // Screen.resolutions can list one size several times at different refresh rates, so
            // the Exists check keeps one entry per width and height pair.
            Resolution [] resolutions = Screen.resolutions;
            foreach (var res in resolutions)
            {
                if (!m_supportedResolutionList.Exists(x => x.width == res.width && x.height == res.height))
                {
                    m_supportedResolutionList.Add(new ResolutionInfo(res.width, res.height));
                }
            }
            // Orders by width, then by height: 1280 x 1024 comes before 1920 x 1080, which comes
            // before 1920 x 1200.
            m_supportedResolutionList.Sort((lhs, rhs) => lhs.width.CompareTo(rhs.width) == 0 ? lhs.height.CompareTo(rhs.height) : lhs.width.CompareTo(rhs.width));
        }

        /// <summary>
        /// Compares through Equals and saves only on a real change, so assigning the current value
        /// writes nothing.
        /// </summary>
        private void SetValue<T>(ref T origValue, T newValue)
        {
            if (origValue.Equals(newValue) == false)
            {
                origValue = newValue;
                Save();
            }
            
        }
        
        public int antiAliasing
        {
            get
            {
                return m_antiAliasing;
            }

            set
            {
                SetValue(ref m_antiAliasing, value);
            }
        }

        public int volumetricFog
        {
            get
            {
                return m_volumetricFog;
            }

            set
            {
                SetValue(ref m_volumetricFog, value);
            }
        }

        public int ao
        {
            get
            {
                return m_ao;
            }

            set
            {
                SetValue(ref m_ao, value);
            }
        }

        public int shadows
        {
            get
            {
                return m_shadows;
            }

            set
            {
                SetValue(ref m_shadows, value);
            }
        }

        public int motionBlur
        {
            get
            {
                return m_motionBlur;
            }

            set
            {
                SetValue(ref m_motionBlur, value);
            }
        }

        public int bloom
        {
            get
            {
                return m_bloom;
            }

            set
            {
                SetValue(ref m_bloom, value);
            }
        }

        public int lod
        {
            get
            {
                return m_lod;
            }

            set
            {
                SetValue(ref m_lod, value);
            }
        }

        public int textureQuality
        {
            get
            {
                return m_textureQuality;
            }

            set
            {
                SetValue(ref m_textureQuality, value);
            }
        }

        public int anisoLevel
        {
            get
            {
                return m_anisoLevel;
            }

            set
            {
                SetValue(ref m_anisoLevel, value);
            }
        }

        public int qualityLevel
        {
            get
            {
                return m_qualityLevel;
            }

            set
            {
                SetValue(ref m_qualityLevel, value);
            }
        }

        /// <summary>
        /// Changing this leaves both stored resolutions untouched; it only switches which one the
        /// resolution property uses.
        /// </summary>
        public int fullscreen
        {
            get
            {
                return m_fullscreen;
            }

            set
            {
                SetValue(ref m_fullscreen, value);
            }
        }

        public int vSync
        {
            get
            {
                return m_vSync;
            }

            set
            {
                SetValue(ref m_vSync, value);
            }
        }

        public int smokeLevel
        {
            get
            {
                return m_smokeLevel;
            }

            set
            {
                SetValue(ref m_smokeLevel, value);
            }
        }
        public ResolutionInfo resolution
        {
            get
            {
                return fullscreen == 0 ? m_windowedResolution : m_fullscreenResolution;
            }
            set
            {
                // Unlike SetValue, this setter saves on every assignment, even an equal value or
                // null.
                if (fullscreen == 0)
                {
                    m_windowedResolution = value;
                }
                else
                {
                    m_fullscreenResolution = value;
                }
                Save();
            }
        }
        public ReadOnlyCollection<ResolutionInfo> supportedResolutionsList
        {
            get
            {
                // AsReadOnly wraps the list without copying, so callers cannot add or remove
                // entries but do see any later reload.
                return m_supportedResolutionList.AsReadOnly();
            }
        }
    };

}
