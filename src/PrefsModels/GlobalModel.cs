/*
 * Holds global player preferences (HUD, camera, audio, chat, cross-platform options, experience
 * and favourite colors), saved through the base prefs model. Most setters act only on a real
 * change. Some of them save, while others only fire a callback or apply the change to cameras,
 * sound or the chat without saving. PostLoad assigns an installation GUID when none is set, loads
 * feature level locks from the game database, and on the first engine start sets every level to 1
 * if the free-content DLC is installed. Apply pushes the camera, sound-effects and music settings
 * to the live game.
 */
using DB.Meta;
using System;
using System.Collections.Generic;
using PelvaLix;
using SimpleJSON;
using TrackLayout.Data;
using UnityEngine;
using static Customization.Customization;
using CodeStage.AntiCheat.ObscuredTypes;

namespace PrefsModels
{
	public class GlobalModel : BasePrefsModel
	{
		public enum SteeringAssist
		{
			None,
			AssistV2,
			AssistV1
		}

		public enum InclinometerMode
		{
			AutoHide,
			Off,
			On
		}

		public class RearviewMirrorInfo
		{
			public Vector2 pos;
			public Vector2 size;
		}

		public float autoBrake;

		public bool showGhost = true;
		public bool speedKmh = true;

		public ulong lastExternalID;

		[JsonIgnore]
		public TrackMetaConfig lastMetaConfig;

		/// <summary>
		/// A value of -1 means no car or track has been chosen yet. PrefsModelCustomCameras treats
		/// lastTrackId -1 as an unknown track.
		/// </summary>
		public int lastCarId = -1;
		public int lastTrackId = -1;

		public SteeringAssist steeringAssistent = SteeringAssist.AssistV2;

		public int lastHintId = 1;
		public int lastLevelNotify = 1;

		public bool padSound = true;

		public int lastCameraId;

		/// <summary>
		/// Experience is kept in an anti-cheat ObscuredInt, which the constructor gives a fresh
		/// crypto key.
		/// </summary>
		private ObscuredInt m_playerExp = 0;
		private int m_chatFont;

		private string m_syncKey = "";

		[JsonIgnore]
		private string m_installationGUID = "";

		/// <summary>
		/// Required player level per feature. It is not serialized and is rebuilt in PostLoad from
		/// the database.
		/// </summary>
		[JsonIgnore]
		public Dictionary<GameGlobalFeature, int> gameFeaturesRequiredLevels = new Dictionary<GameGlobalFeature, int>();

		[JsonIgnore]
		public Action PlayerExpChanged;

		[JsonIgnore]
		public Action onShowMinimapChanged;

		[JsonIgnore]
		public Action onShowPremiumStatusChanged;

		private bool m_showMinimap = true;
		private bool m_showPrimiumStatus = true;
		private bool m_chatSingleplayer = true;
		private bool m_camDynamic = true;
		private bool m_camCockpit;

		private int m_cameraOrbitStick = 1;

		private float m_musicVolume = 0.6f;
		private float m_soundFXVolume = 0.8f;

		private InclinometerMode m_inclinometerMode;

		private bool m_rearviewMirror;

		[JsonIgnore]
		public Action onRearviewMirrorChanged;

		public RearviewMirrorInfo rearviewMirrorInfo;

		[JsonIgnore]
		public Action onCrossPlatformPlayChanged;

		private bool m_crossPlatformSteam = true;
		private bool m_workshopNetworkCars = true;

		public bool colorSchemeRGB;

		private int m_newsInfoVersion;

		public List<CarColorFavorite> favoriteColors = new List<CarColorFavorite>();
		public Dictionary<UIPaintCustomizationContext.EStateType, string> selectedFavoriteId = new Dictionary<UIPaintCustomizationContext.EStateType, string>();

		public int chatFont
		{
			get
			{
				return m_chatFont;
			}
			set
			{
				if (value != m_chatFont)
				{
					m_chatFont = value;
					Save();
				}
			}
		}
		
		public int playerExp
		{
			get
			{
				return m_playerExp;
			}
			set
			{
				// Saves before notifying listeners, so handlers run after the new value is stored.
				if (value != m_playerExp)
				{
					m_playerExp = value;
					Save();
					this.PlayerExpChanged?.Call();
				}
			}
		}

		public string syncKey
		{
			get
			{
				return m_syncKey;
			}
			set
			{
				if (value != m_syncKey)
				{
					m_syncKey = value;
					Save();
				}
			}
		}

		public string installationGUID
		{
			get
			{
				return m_installationGUID;
			}
		}

		public bool showMinimap
		{
			get
			{
				return m_showMinimap;
			}
			set
			{
				// A change only fires the callback; no Save is called here.
				if (m_showMinimap!=value)
				{
					m_showMinimap = value;
					this.onShowMinimapChanged?.Call();
				}
			}
		}

        public bool showPrimiumStatus
        {
			get
			{
				return m_showPrimiumStatus;
			}
			set
			{
				if (m_showPrimiumStatus != value)
				{
					m_showPrimiumStatus = value;
					this.onShowPremiumStatusChanged?.Call();
				}
			}
		}

        public bool chatSingleplayer
		{
			get
			{
				return m_chatSingleplayer;
			}
			set
			{
				if (m_chatSingleplayer != value)
				{
					// The chat window, when one exists, is shown or hidden to match.
					m_chatSingleplayer = value;
					if(UICommon.chat)
						UICommon.chat.SetVisible(value);
				}
			}
		}
		public bool camDynamic
		{
			get
			{
				return m_camDynamic;
			}
			set
			{
				if (m_camDynamic != value)
				{
					// Camera toggles are reapplied to all live cameras; no Save is called.
					m_camDynamic = value;
					ApplyCamEffects();
				}
			}
		}

		public bool camCockpit
		{
			get
			{
				return m_camCockpit;
			}
			set
			{
				if (m_camCockpit != value)
				{
					m_camCockpit = value;
					ApplyCamEffects();
				}
			}
		}

		public int cameraOrbitStick
        {
			get
            {
				return m_cameraOrbitStick;
            }
			set
            {
				// Assigned unconditionally, with no save or callback.
				m_cameraOrbitStick = value;
            }
        }

		public float musicVolume
		{
			get
			{
				return m_musicVolume;
			}
			set
			{
				if (m_musicVolume != value)
				{
					// Applied to SoundController right away; not saved here.
					m_musicVolume = value;
					ApplyMusicVolume();
				}
			}
		}

		public float soundFXVolume
		{
			get
			{
				return m_soundFXVolume;
			}
			set
			{
				if (m_soundFXVolume != value)
				{
					m_soundFXVolume = value;
					ApplySoundFXVolume();
				}
			}
		}

		public InclinometerMode inclinometerMode
		{
			get
			{
				return m_inclinometerMode;
			}
			set
			{
				// Saves on every assignment, even when the value is unchanged.
				m_inclinometerMode = value;
				Save();
			}
		}

		public bool isRearviewMirrorVisible
		{
			get
			{
				return m_rearviewMirror;
			}
			set
			{
				// Saves and notifies on every assignment, even when the value is unchanged.
				m_rearviewMirror = value;
				Save();
				this.onRearviewMirrorChanged?.Call();
			}
		}

		public bool crossPlatformPlay
		{
			get
			{
				return m_crossPlatformSteam;
			}
			set
			{
				if (value != m_crossPlatformSteam)
				{
					m_crossPlatformSteam = value;
					Save();
					this.onCrossPlatformPlayChanged?.Call();
				}
			}
		}
		public bool workshopNetworkCars
		{
			get
			{
				return m_workshopNetworkCars;
			}
			set
			{
				m_workshopNetworkCars = value;
				Save();
			}
		}

		public int newsInfoVersion
		{
			get
			{
				return m_newsInfoVersion;
			}
			set
			{
				m_newsInfoVersion = value;
				Save();
			}
		}
		
		public GlobalModel()
		{
			m_playerExp.ApplyNewCryptoKey();
		}

		public override void PostLoad()
		{
			if (string.IsNullOrEmpty(m_installationGUID))
			{
				// A GUID is created only when the field is empty, and Save is called so the new id
				// is written.
				m_installationGUID = Guid.NewGuid().ToString();
				Save();
			}

			// Required levels are reloaded from the database locks on every PostLoad.
			gameFeaturesRequiredLevels = DI.DependencyInjector.Resolve<DB.BaseModel>().GetSingle<FeatuersLocksInfo>().GetDispatchedLocks();

			// The subscription is OneCall, so the DLC check runs on the next engine start, not
			// now.
			GameEvents.OnGameEngineStart.Subscribe(
				GameEventFlag.OneCall,
				(GameEvents.EventInfo e) => { TryUnlockGameFeaturesRequiredLevels(); });
		}

		protected override bool CompareRecovePrefs(BasePrefsModel reserveModel)
		{
			if (!(reserveModel is GlobalModel globalModel))
				return true;

			// Only experience is compared; other settings may differ.
			return playerExp == globalModel.playerExp;
		}

		public void TryUnlockGameFeaturesRequiredLevels()
		{
			if (GameOverlay.Overlay.instance.IsDLCInstalled(GameOverlay.DLCCode.FreeContent))
			{
				foreach (GameGlobalFeature value in Enum.GetValues(typeof(GameGlobalFeature)))
				{
					// With the free-content DLC installed, every feature's required level becomes
					// 1.
					gameFeaturesRequiredLevels[value] = 1;
				}
			}
		}

		public void Apply()
		{
			ApplyCamEffects();
			ApplySoundFXVolume();
			ApplyMusicVolume();
		}

		private void ApplyCamEffects()
		{
			// FOV comes from console variables. Values below 1, such as an unset 0, fall back to
			// 60.
			float desiredFov = GameConsole.Float["r_fov"];
			if (desiredFov < 1.0f)
				desiredFov = 60;

			float desiredFovCockpit = GameConsole.Float["r_fov_cockpit"];
			if (desiredFovCockpit < 1.0f)
				desiredFovCockpit = 60;

			var cams = UnityEngine.Object.FindObjectsOfType<BaseCamera>();
            if (cams != null)
            {
                foreach (var cam in cams)
                {
					// Rear cameras get the dynamic-effect toggle and also the general FOV below.
					if (cam is CARXRearCamera rearCam)
						rearCam.effectIsOn = camDynamic;

                    if (cam is CARXCockpitCamera cockpitCam)
                    {
						cockpitCam.dynamicCockpit = camCockpit;
						// Cockpit cameras use camCockpit for both the dynamic flag and velocity
						// scaling: 0.7 when on and 0 when off.
						cockpitCam.velocityScale = camCockpit ? 0.7f : 0.00f;
						cam.SetFOV(desiredFovCockpit);
					}
					else
					{
						cam.SetFOV(desiredFov);
					}
                }
            }
		}

		private void ApplySoundFXVolume()
		{
			SoundController.SetSoundFXVolume(soundFXVolume);
		}

		private void ApplyMusicVolume()
		{
			SoundController.SetMusicVolume(musicVolume);
		}
	}
}
