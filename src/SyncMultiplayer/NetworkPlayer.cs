/*
 * Represents one session participant, local or remote. It holds the server properties, a Points
 * score record, a color from a shared pool, the current subroom and the car. Cars are built
 * asynchronously by PlayerCarFactory. NetworkSpawn loads the regular car, while ConstructUGCCar
 * builds a replacement that waits hidden in m_ugcCar. AttachCar installs whichever car is used and
 * places it through Spawn. OnLeave frees the color and room, destroys a remote car and marks the
 * player dead, after which any late car is destroyed instead of attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace SyncMultiplayer
{
	public class NetworkPlayer
	{
		/// <summary>
		/// Per-player score record. For the local player, the points and maxPoints setters also
		/// write into the game's NetworkGameStats.
		/// </summary>
		public class Points
		{
			private NetworkPlayer m_owner;

			public int generation;
			
			private ObscuredInt m_points;
			private ObscuredInt m_maxPoints;
			private ObscuredInt m_driftPoints;
			public int raceProgress;
			
			private ObscuredFloat m_raceTime;

			private ObscuredInt m_RAWDriftPoints;

			public int points
			{
				get { return m_points; }
				set
				{
					m_points = value;
					if(m_owner.IsLocal)
						m_owner.m_game.stats.pointsAll = value;
				}
			}

			public int maxPoints
			{
				get { return m_maxPoints; }
				set
				{
					m_maxPoints = value;
					// Only raises the session's best drift and never lowers it. Example: with
					// stats at 500, setting maxPoints to 300 leaves the stats at 500.
					if (m_owner.IsLocal && m_maxPoints > m_owner.m_game.stats.pointsPerDrift)
						m_owner.m_game.stats.pointsPerDrift = m_maxPoints;
				}
			}

			public int driftPoints
			{
				get { return m_driftPoints; }
				set { m_driftPoints = value; }
			}

			public float raceTime
			{
				get { return m_raceTime; }
				set { m_raceTime.Set(value); }
			}

			public int RAWDriftPoints
			{
				get { return m_RAWDriftPoints; }
				set { m_RAWDriftPoints = value; }
			}

			public Points(NetworkPlayer owner)
			{
				generation = 0;
				m_owner = owner;
				// m_owner must be set first because the setters that Clear calls read it.
				Clear(true);
			}

			/// <summary>
			/// Clear(false) resets only per-race values (drift, progress, time) and keeps the
			/// totals; Restart uses this form.
			/// </summary>
			public void Clear(bool allData)
			{
				driftPoints = 0;
				raceProgress = 0;
				raceTime = 0;

				if (allData)
				{
					RAWDriftPoints = 0;
					points = 0;
					maxPoints = 0;
				}
			}
		}

		public string collideGroup = "";

		public byte SlotID;
		public int NetworkID;
		private SubroomInfo m_attachedRoom;

		public bool isInMyRoom;

		public bool isFinished;
		public byte spawnGeneration;
		public int attachedSubroomIndex;
		public GameOverlay.PlayerId PlayerId { get { return PlayerProperties.PlayerID; } set { PlayerProperties.PlayerID = value; } }

		private NetworkPlayerColor m_playerColor;

		public readonly Points points;
		
		public bool ugcCarReadyForConstruction;
		private RaceCar m_ugcCar;

		public int ping;
		public bool IsMasterClient;
		private NetworkGame m_game;
		private bool m_dead;
		
		private string m_originalNickName;
		private string m_filteredName;
		private string m_filteredNameWithPlatformIcon;

		public SubroomInfo attachedRoom
		{
			get { return m_attachedRoom; }
			set
			{
				// Reassigning the same room does nothing, so the setter never adds this player
				// twice to one room's runtimePlayers.
				if (m_attachedRoom == value) return;

				// Moves this player from the old room's runtimePlayers to the new one; null just
				// detaches.
				if (m_attachedRoom != null)
					m_attachedRoom.runtimePlayers.Remove(this);
				
				if (value != null)
					value.runtimePlayers.Add(this);

				m_attachedRoom = value;

				// After each room change the local player is relinked to the car the local
				// controller drives.
				if (IsLocal && PlayerCarControl.instance)
				{
					userCar = PlayerCarControl.instance.car;
					if (userCar)
						userCar.networkPlayer = this;
				}
			}
		}
		public UnityEngine.Color networkColor { get { return m_playerColor.color; } }

		public RaceCar userCar { get; set; }

		public PlayerCarFactory carFactory { get; private set; }

		#region Player Information

		public SmartfoxPlayerProperties PlayerProperties;

		public bool IsPremium { get { return PlayerProperties.Premium; } }

		public string OriginaNickName { get { return m_originalNickName; } }

		public string FilteredNickName { get { return m_filteredName; } }

		public string FilteredNickNameWithPlatformIcon { get { return m_filteredNameWithPlatformIcon; } }

		public bool IsLocal
		{
			get;
			private set;
		}

		public NetworkPlayer(NetworkGame game, bool isLocal, SmartfoxPlayerProperties playerProperties)
		{
			m_game = game;
			// Points is built before IsLocal is assigned, so its initial Clear does not touch the
			// game's stats.
			points = new Points(this);
			carFactory = DI.DependencyInjector.Resolve<PlayerCarFactory>();
			PlayerProperties = playerProperties;
			isInMyRoom = isLocal;
			IsLocal = isLocal;
			// The local player gets gray without taking a slot from the color pool.
			m_playerColor = new NetworkPlayerColor(isLocal);
			if(isLocal && PlayerCarControl.instance)
				userCar = PlayerCarControl.instance.car;

			m_originalNickName = playerProperties.Name;
			// The returned text is applied now, and the lambda routes any filtered text it later
			// receives through the same method.
			if (!string.IsNullOrEmpty(m_originalNickName))
				UpdateFilteredName(GameOverlay.Overlay.instance.GetFilteredCachedText(GameOverlay.TextFilterType.Nickname, PlayerProperties.PlayerID.platform, PlayerProperties.Name, filtered => UpdateFilteredName(filtered)));
		}
		
		private void UpdateFilteredName(string rawFilteredName)
		{
			// NGUI color codes become rich text, and a platform icon tag is appended for the car's
			// label.
			m_filteredName         = UIUtils.ConvertNGUIColorToRich(rawFilteredName); 
			m_filteredNameWithPlatformIcon   = m_filteredName + UIUtils.GetPlatfomIconTagIfNeed(PlayerId.platform);

			// Updates an existing car's label; a car attached later receives the name in
			// AttachCar.
			if (userCar != null)
				userCar.UpdateNickName(m_filteredNameWithPlatformIcon);
		}
		
		#endregion

		public void NetworkSpawn(Action onDone)
		{
			// A UGC car already waiting from ConstructUGCCar is attached immediately, with no
			// load.
			if (m_ugcCar != null) {
				if (AttachCar(m_ugcCar))
					GeneralExtensions.SafeCall(onDone);
				m_ugcCar = null;
				return;
			}

			int id = PlayerProperties.CarId;
			var profileId = PlayerProperties.ProfileId;
			var visual = PlayerProperties.VisualSettings;
			var profile = PlayerProperties.Profile;

			var db = NetworkController.InstanceGame.baseModel.GetById<DB.Meta.PlayerCar>(id);
			// When the car is missing from the database, disabled or forced off, falls back to car
			// id 1 with no profile. The visual is a stripped copy, so the player's own settings
			// object is not emptied.
			if (db == null || !db.enabled || db.forcedDisable) {
				id = 1;
				visual = visual.Copy();
				visual.parts.Clear();
				visual.networkparts.Clear();
				profile = null;
			}

			// m_carLoader stays non-null while loading, which lets IsCarLoading and GrabUGCCar
			// detect an ongoing load.
			m_carLoader = TimeController.RunCoroutine(carFactory.CreateNetworkRaceCar(this, id, profile, visual, (car) => {
				m_carLoader = null;
				// A UGC car that arrived during this load wins, and the freshly loaded car is
				// destroyed.
				if(m_ugcCar != null) {
					UnityEngine.Object.Destroy(car.gameObject);
					car= m_ugcCar;
					m_ugcCar = null;
				}

				if(AttachCar(car))
					GeneralExtensions.SafeCall(onDone);
			}));
		}
		
		private bool AttachCar(RaceCar car)
		{
			// Any previous car is destroyed first, so the player owns at most one car.
			if (userCar != null) {
				UnityEngine.Object.Destroy(userCar.gameObject);
				userCar = null;
			}

			userCar = car;
			if (userCar != null) {
				// A remote player who left while loading gets no car, and onDone is not called.
				if (m_dead && !IsLocal) {
					UnityEngine.Object.Destroy(userCar.gameObject);
					userCar = null;
				} else {
					userCar.networkColor = networkColor;
					userCar.networkPlayer = this;
					userCar.SpawnNickNameUIPrefab(FilteredNickNameWithPlatformIcon);
					Spawn(null);
					// Gear shifting is forced to automatic with auto clutch, whatever the car's
					// prior settings.
					userCar.carX.gearShifting = PelvaLix.GearShiftType.Automatic;
					userCar.carX.autoClutch = true;
					return true;
				}
			}

			return false;
		}

		public bool IsCarLoading()
		{
			return m_carLoader != null;
		}

		private IEnumerator m_carLoader;

		public void ConstructUGCCar()
		{
			// The ready flag is cleared even when the player has left, so each request is consumed
			// once.
			ugcCarReadyForConstruction = false;
			if (m_dead)
				return;

			int id = PlayerProperties.CarId;
			var profileId = PlayerProperties.ProfileId;
			var visual = PlayerProperties.VisualSettings;
			var profile = PlayerProperties.Profile;

			// Passes a copy of the visual so the factory does not share the properties' object.
			TimeController.RunCoroutine(carFactory.CreateNetworkRaceCar(this, id, profile, visual.Copy(), GrabUGCCar));
		}

		/// <summary>
		/// Receives a built UGC car, replacing any earlier pending one, and keeps it hidden in
		/// m_ugcCar.
		/// </summary>
		private void GrabUGCCar(RaceCar car)
		{
			if (m_ugcCar != null)
				UnityEngine.Object.Destroy(m_ugcCar.gameObject);
			
			m_ugcCar = null;
			if (m_dead) {
				UnityEngine.Object.Destroy(car.gameObject);
				return;
			}
			
			// During a regular load the car only waits, and the load's callback picks it up.
			if (IsCarLoading()) {
				m_ugcCar = car;
				m_ugcCar.gameObject.SetActive(false);
			} else {
				m_ugcCar = car;
				m_ugcCar.gameObject.SetActive(false);
				// With no load running, the current car is removed, and the camera is moved to the
				// hidden UGC car if it followed the old one. The next NetworkSpawn attaches it.
				if (userCar != null) {
					if (CameraSwitch.instance.GetCar() == userCar)
						CameraSwitch.instance.SetCar(m_ugcCar, false);

					UnityEngine.Object.Destroy(userCar.gameObject);
					userCar = null;
				}
			}
		}
		
		public NetworkSubraceDescriptor.Descriptor Restart(string startName, int position, bool center, bool oddShift)
		{
			isFinished = false;
			NetworkSubraceDescriptor.Descriptor descriptor = Spawn(startName, position, center, oddShift);
			if (IsLocal && PlayerCarControl.instance) {
				// spawnGeneration is a byte, so it wraps from 255 to 0.
				++spawnGeneration;
				// Drift and point state are reset only while the main state is the freeride race
				// mode.
				var gameState = States.mainCurrent as SyncNetFreerideRaceModeState;
				if (gameState) {
					gameState.Reset(false);
					gameState.ResetPoints();
					points.Clear(false);
					gameState.driftController.allowRepeatDrift = false;
				}
			}
			return descriptor;
		}

		public void FlushMapToDefault()
		{
			ConfigurationManager config = UnityEngine.Object.FindObjectOfType<ConfigurationManager>();
			if (!config)
				return;
			
			// The network-specific default data is preferred; "default" is activated only when it
			// returns null.
			if (config.GetAndActivateData<CheckpointsData> ("defaultnetwork") != null)
				return;
			
			config.GetAndActivateData<CheckpointsData>("default");
		}

		public void ShowMap(string name = "")
		{
			ConfigurationManager config = UnityEngine.Object.FindObjectOfType<ConfigurationManager>();
			if (!config)
				return;
			
			// With no name, the attached room's point name is used, and with neither the default
			// map is restored.
			if(string.IsNullOrEmpty(name) && attachedRoom != null)
				name = attachedRoom.settings.pointName;

			if (!string.IsNullOrEmpty(name))
			{
				// Skips reactivation when the requested point is already the active one.
				if(config.lastNetworkPoint && config.lastNetworkPoint.name == name)
					return;
				
				config.GetAndActivateNetworkData<CheckpointsData>(name);
			}
			else
			{
				FlushMapToDefault();
			}
		}

		/// <summary>
		/// Places the car on the start line of the named checkpoints, or the first available ones,
		/// and returns the descriptor of the active network point or the default.
		/// </summary>
		private NetworkSubraceDescriptor.Descriptor Spawn(string startName, int position = 0, bool center = true, bool oddShift = false)
		{
			// A local player without a car adopts the controlled car; a remote player without a
			// car cannot spawn.
			if (userCar == null)
			{
				if (IsLocal)
				{
					userCar = PlayerCarControl.instance.car;
					if (userCar == null)
						return null;
				}
				else return null;
			}

			var cfg = UnityEngine.Object.FindObjectOfType<ConfigurationManager>();
			if (!cfg) return null;

			var cps = cfg.GetAndActivateNetworkData<CheckpointsData>(startName);
			if (cps == null)
				cps = cfg.GetDataByType<CheckpointsData>();
			
			var trigger = cfg.lastNetworkPoint ? cfg.lastNetworkPoint.GetComponentInChildren<NetworkSubraceDescriptor>() : null;
			var descriptor = trigger == null ? NetworkSubraceDescriptor.GetDefault() : trigger.descriptor;

			var line = cps.GetStartLine();
			if (RaceTrack.instance)
			{
				var spline = RaceTrack.instance.centerLine;

				float myDistance, _;
				spline.ProjectPoint(line.transform.position, out myDistance, out _);

				Vector3 lpos, lope;

				// Grid layout: two cars per row, each row 8 units farther back along the center
				// line. Example: position 4 with oddShift gives half 2 and shift -5, so the car is
				// sampled at start minus lengthFront minus 21.
				int half = position / 2;
				float oddShift2 = -1; 
				if (oddShift && position % 2 == 0)
					oddShift2 = -5;
				spline.SamplePoint(myDistance - userCar.lengthFront - 8.0f * half + oddShift2, out lpos, out lope);

				if (!center)
				{
					// Turns the track direction sideways in the horizontal plane, scaled to 1.5
					// units. Even slots are placed on one side and odd slots on the other.
					lope = new Vector3(-lope.z, lope.y, lope.x).normalized * 1.5f;
					if(position % 2 == 0)
						lope = -lope;
					lpos += lope;
				}

				var trans = userCar.getTransform;
				trans.rotation = line.transform.rotation;
				trans.position = lpos + (Vector3.up * userCar.spawnHeight);
			}
			else
			{
				var trans = userCar.getTransform;
				trans.rotation = line.transform.rotation;
				// Without a race track, the car sits behind the line by its front length plus 1
				// unit along its new forward axis.
				trans.position = (line.transform.position + Vector3.up * userCar.spawnHeight) - trans.forward * (userCar.lengthFront + 1);
			}

			var body = userCar.getRigidbody;
			// Clears motion so the teleported car does not keep its previous velocity.
			body.velocity = Vector3.zero;
			body.angularVelocity = Vector3.zero;

			return descriptor;
		}

		public void OnLeave()
		{
			// Game systems are told first, while the player still has its room and car.
			if (NetworkController.InstanceGame.systems)
				NetworkController.InstanceGame.systems.DoPlayerLeave(this);

			attachedRoom = null;
			
			if (m_playerColor != null)
				m_playerColor.Release();
			
			// The local car is left alone because the local controller owns it.
			if(userCar != null && !IsLocal)
			{
				UnityEngine.Object.Destroy(userCar.gameObject);
				userCar = null;
			}
			
			// From now on, cars that finish loading late are destroyed.
			m_dead = true;
		}

		public class NetworkPlayerColor
		{
			/// <summary>
			/// Static pool shared by all players, holding indices into networkColors: free ones in
			/// m_colorPool and taken ones in m_activeColors.
			/// </summary>
			private static List<byte> m_colorPool = new List<byte>();
			private static List<byte> m_activeColors = new List<byte>();
			private static MinimapIconSettings m_settings = null;

			private Color m_selectedColor;

			public Color color
			{
				get { return m_selectedColor; }
			}

			private int m_color = -1;

			public NetworkPlayerColor(bool isLocal)
			{
				Initialize();

				// Remote players take a random free index and get gray once the pool is empty.
				// Example: pool {0,1,2,3} and a roll of 2 takes index 2 and removes it from the
				// pool.
				if (!isLocal && m_colorPool.Count > 0)
				{
					int selectedColor = UnityEngine.Random.Range(0, m_colorPool.Count);

					m_color = m_colorPool[selectedColor];
					m_colorPool.RemoveAt(selectedColor);
					m_activeColors.Add((byte) m_color);
					m_selectedColor = m_settings.networkColors[m_color];
				}
				else
				{
					m_color = -1;
					m_selectedColor = Color.gray;
				}
			}

			public void Release()
			{
				// Returns the index to the pool only once, since m_color becomes -1 afterward.
				if (m_color != -1)
				{
					m_activeColors.Remove((byte) m_color);
					m_colorPool.Add((byte) m_color);
					m_color = -1;
					m_selectedColor = Color.gray;
				}
			}

			private void Initialize()
			{
				// Settings load once for all instances, and the pool is filled with every color
				// index.
				if (m_settings == null)
				{
					m_settings = Resources.Load<MinimapIconSettings>("MinimapIconSettings");
					for (byte i = 0; i < m_settings.networkColors.Length; ++i)
						m_colorPool.Add(i);
				}
			}
		}
	}
}
