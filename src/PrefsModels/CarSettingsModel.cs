/*
 * Persists per-car customization: visual settings, the chosen tuning profile per car, profile
 * controller values and vinyl presets, all keyed by integer ids and serialized as JSON. After a
 * load, PostLoad fills gaps from the game database and validates entries, then RestoreValues turns
 * each profile's stored raw values into controller values. Save runs StoreValues first to convert
 * controllers back into raw values. A copy can be exported as Base64 JSON, or merged in from
 * Base64 or remote storage; incoming entries overwrite local ones per key, and the result is saved
 * and re-initialized. Remote writes happen only on the save that follows SaveAndWriteToRemote,
 * which sends a zipped copy of the JSON.
 */
using CarProfile;
using Customization;
using DB.Meta;
using SimpleJSON;
using SyncMultiplayer;
using System;
using System.Collections.Generic;
using UnityEngine;
using VinylSystem;
using static Customization.Customization;

namespace PrefsModels
{
	public class CarSettingsModel : BasePrefsModel
	{
		/// <summary>
		/// Visual settings per car id. InitVisual adds a default entry for each database car that
		/// lacks one.
		/// </summary>
		[JsonSerialize]
		private Dictionary<int, CarVisualManager.VisualSettings> m_carVisualSettingsData = new Dictionary<int, CarVisualManager.VisualSettings>();

		/// <summary>
		/// Selected profile id per car id. InitProfiles gives each missing car a default profile
		/// and throws if the car has none.
		/// </summary>
		[JsonSerialize]
		private Dictionary<int, int> m_profilePerCar = new Dictionary<int, int>();

		/// <summary>
		/// Profiles keyed by profile id. Each profile's values are rebuilt from its controllers on
		/// Save and turned back into controllers after load.
		/// </summary>
		[JsonSerialize]
		private ProfilesInfo m_profilesInfo = new ProfilesInfo();

		/// <summary>
		/// Vinyl presets per car id, created lazily by GetVinylsInfoForCar.
		/// </summary>
		[JsonSerialize]
		private Dictionary<int, CarVilylsInfo> m_carVinylPreset = new Dictionary<int, CarVilylsInfo>();

		private DB.BaseModel m_model;

		private readonly string REMOTE_MODEL_NAME = "customization.dat";
		/// <summary>
		/// Set by SaveAndWriteToRemote and cleared by DoRealSave or SetVisualForCar, so only one
		/// real save carries the data to remote storage.
		/// </summary>
		private bool m_needWriteToRemote;

		public CarSettingsModel()
		{
			// The shared database is used for every car and profile lookup below.
			m_model = DI.DependencyInjector.Resolve<DB.BaseModel>();
		}

		public string SerializeBase()
		{
			// Produces the same JSON bytes as SerializeByJSON, as Base64 text.
			// DeserializeAndMergeBase reverses it.
			byte[] dataBuffer = CustomTypes.SerializeByJSON(this);
			return Convert.ToBase64String(dataBuffer);
		}

		public byte[] SerializeByJSON()
		{
			return CustomTypes.SerializeByJSON(this);
		}

		private void DeserializeAndMerge(byte[] bytes)
		{
			CarSettingsModel carSettingsModel = null;
			try
			{
				// Unreadable input is swallowed and treated as no data, so a bad payload leaves
				// this model untouched.
				carSettingsModel = CustomTypes.DeserializeByJSON<CarSettingsModel>(bytes);
			}
			catch
			{
				carSettingsModel = null;
			}
			if (carSettingsModel == null)
			{
				return;
			}
			// The current save permission is kept so that the forced save below can restore it.
			bool flag = isSaveAllowed;
			// Each section is merged key by key: incoming entries replace local ones with the same
			// id, and local-only ids stay. For example, local cars {1,2} plus incoming {2,3} give
			// {1,2,3}, with car 2 taken from the incoming data.
			if (carSettingsModel.m_carVisualSettingsData != null)
			{
				foreach (KeyValuePair<int, CarVisualManager.VisualSettings> carVisualSettingsDatum in carSettingsModel.m_carVisualSettingsData)
				{
					m_carVisualSettingsData[carVisualSettingsDatum.Key] = carVisualSettingsDatum.Value;
				}
			}
			if (carSettingsModel.m_profilePerCar != null)
			{
				foreach (KeyValuePair<int, int> item in carSettingsModel.m_profilePerCar)
				{
					m_profilePerCar[item.Key] = item.Value;
				}
			}
			if (carSettingsModel.m_profilesInfo != null)
			{
				foreach (KeyValuePair<int, ProfilesInfo.Profile> profile in carSettingsModel.m_profilesInfo.profiles)
				{
					m_profilesInfo.profiles[profile.Key] = profile.Value;
				}
			}
			if (carSettingsModel.m_carVinylPreset != null)
			{
				foreach (KeyValuePair<int, CarVilylsInfo> item2 in carSettingsModel.m_carVinylPreset)
				{
					m_carVinylPreset[item2.Key] = item2.Value;
				}
			}
			// Saving is forced even if it is currently disallowed, and the previous permission is
			// put back afterwards.
			isSaveAllowed = true;
			Save();
			isSaveAllowed = flag;
			// The load-time fixes are run again on the merged data before Start.
			PostLoad();
			Start();
		}

		public void DeserializeAndMergeBase(string codebase)
		{
			// Null or empty input does nothing. Malformed Base64 makes FromBase64String throw
			// before any merge.
			if (!string.IsNullOrEmpty(codebase))
			{
				byte[] bytes = Convert.FromBase64String(codebase);
				DeserializeAndMerge(bytes);
			}
		}

		public override void PostLoad()
		{
			// Visual entries and profile ids are fixed up first. RestoreValues then rebuilds
			// controller values from the stored raw values.
			InitVisual();
			InitProfiles();
			RestoreValues();
		}

		public override void Load()
		{
			base.Load();
		}

		public override void Save()
		{
			// Raw values are refreshed from the controllers before the base class serializes, so
			// the saved values match the current tuning.
			StoreValues();
			base.Save();
		}

		/// <summary>
		/// For each profile whose id exists as a PlayerCarProfile, each stored raw value is mapped
		/// through the first changer of the dyno controller with the same name, using
		/// EvaluatePhase, and the result is written into controllers. Values with no matching
		/// controller, or a controller without changers, leave controllers untouched.
		/// </summary>
		private void RestoreValues()
		{
			using (Dictionary<int, ProfilesInfo.Profile>.Enumerator enumerator = m_profilesInfo.profiles.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<int, ProfilesInfo.Profile> current = enumerator.Current;
					PlayerCarProfile byId = m_model.GetById<PlayerCarProfile>(current.Key);
					if (byId == null)
					{
						continue;
					}
					using Dictionary<string, float>.Enumerator enumerator2 = current.Value.values.GetEnumerator();
					while (enumerator2.MoveNext())
					{
						KeyValuePair<string, float> valueKvp = enumerator2.Current;
						float value = valueKvp.Value;
						CarProfileController carProfileController = byId.dynoInfo.controllers.Find((CarProfileController x) => x.name.Equals(valueKvp.Key));
						if (carProfileController != null && carProfileController.changers != null && carProfileController.changers.Count > 0)
						{
							float value2 = carProfileController.changers[0].EvaluatePhase(value, carProfileController.isPercent);
							current.Value.controllers[valueKvp.Key] = value2;
						}
					}
				}
			}
		}

		/// <summary>
		/// Works as the inverse of RestoreValues. It clears each profile's values, then, for
		/// profiles found in the database, converts each controller value back with
		/// EvaluateOriginalValue of the first changer. Profiles missing from the database end up
		/// with empty values, and controllers without a matching dyno controller are left out of
		/// values.
		/// </summary>
		private void StoreValues()
		{
			using Dictionary<int, ProfilesInfo.Profile>.Enumerator enumerator = m_profilesInfo.profiles.GetEnumerator();
			while (enumerator.MoveNext())
			{
				KeyValuePair<int, ProfilesInfo.Profile> current = enumerator.Current;
				current.Value.values.Clear();
				PlayerCarProfile byId = m_model.GetById<PlayerCarProfile>(current.Key);
				if (byId == null)
				{
					continue;
				}
				using Dictionary<string, float>.Enumerator enumerator2 = current.Value.controllers.GetEnumerator();
				while (enumerator2.MoveNext())
				{
					KeyValuePair<string, float> controllerKvp = enumerator2.Current;
					CarProfileController carProfileController = byId.dynoInfo.controllers.Find((CarProfileController x) => x.name.Equals(controllerKvp.Key));
					if (carProfileController != null && carProfileController.changers != null && carProfileController.changers.Count > 0)
					{
						float value = carProfileController.changers[0].EvaluateOriginalValue(controllerKvp.Value, carProfileController.isPercent);
						current.Value.values.Add(controllerKvp.Key, value);
					}
				}
			}
		}

		private void InitVisual()
		{
			// The part database is loaded before any settings are checked against cars.
			Customization.CarPartDatabase.Load();
			foreach (PlayerCar item in m_model.QueryAll<PlayerCar>())
			{
				if (!m_carVisualSettingsData.ContainsKey(item.id))
				{
					m_carVisualSettingsData[item.id] = new CarVisualManager.VisualSettings();
				}
			}
			// Entries whose id is no longer in the database are kept but not validated.
			foreach (KeyValuePair<int, CarVisualManager.VisualSettings> item in m_carVisualSettingsData)
			{
				PlayerCar byId = m_model.GetById<PlayerCar>(item.Key);
				if (byId == null)
				{
					continue;
				}
				CarVisualManager.VisualSettings value = item.Value;
				// Settings that don't fit this car are reset in place rather than removed.
				if (!value.IsCorrectForCar(byId, m_model))
				{
					GameLog.Print(AlertLevel.Error, "Prefs", "Wrong visual settings for the car " + item.Key + ". Resetting.");
					value.Reset();
				}
				if (value.vinylLayers == null)
				{
					GameLog.Print(AlertLevel.Error, "Prefs", "Wrong visual settings for the car " + item.Key + ". Empty layer list.");
					value.vinylLayers = new List<VinylLayer>();
					// A fresh empty list has no null layers to remove, so the loop moves on.
					continue;
				}
				int count = value.vinylLayers.Count;
				// For example, 5 layers with 2 nulls leave 3, and the changed count triggers the
				// log below.
				value.vinylLayers.RemoveAll((VinylLayer l) => l == null);
				int count2 = value.vinylLayers.Count;
				if (count != count2)
				{
					GameLog.Print(AlertLevel.Error, "Prefs", "Wrong visual settings for the car " + item.Key + ". Null layers removed.");
				}
			}
		}

		protected override void DoRealSave(string json)
		{
			base.DoRealSave(json);
			// The flag is cleared before the remote write, so a failed remote write is not retried
			// on the next save.
			if (m_needWriteToRemote)
			{
				m_needWriteToRemote = false;
				WriteToRemote(json);
			}
		}

		protected override bool CompareRecovePrefs(BasePrefsModel reserveModel)
		{
			// A reserve of a different type yields true. Otherwise the JSON bytes of both models
			// must match exactly.
			if (!(reserveModel is CarSettingsModel carSettingsModel))
			{
				return true;
			}
			return System.Linq.Enumerable.SequenceEqual(SerializeByJSON(), carSettingsModel.SerializeByJSON());
		}

		private void WriteToRemote(string json)
		{
			// Nothing happens when the storage has no remote support.
			if (!m_storageSystem.IsRemoteSupported())
			{
				return;
			}
			byte[] array = null;
			try
			{
				// A zip failure is logged and the remote write is skipped. The local save in
				// DoRealSave has already happened.
				array = CustomTypes.Zip(json);
			}
			catch (Exception ex)
			{
				GameLog.Print(AlertLevel.Error, "Save", ex.ToString());
				array = null;
			}
			if (array != null)
			{
				m_storageSystem.WriteToRemoteStorage(REMOTE_MODEL_NAME, array);
			}
		}

		public void SaveAndWriteToRemote()
		{
			// The flag is picked up by DoRealSave when this save is written.
			m_needWriteToRemote = true;
			Save();
		}

		public void ReadFromRemote()
		{
			if (!m_storageSystem.IsRemoteSupported())
			{
				return;
			}
			byte[] data = null;
			try
			{
				// Read errors are logged and treated as no data.
				m_storageSystem.ReadFromRemoteStorage(REMOTE_MODEL_NAME, out data);
			}
			catch (Exception ex)
			{
				GameLog.Print(AlertLevel.Error, "Save", ex.ToString());
				data = null;
			}
			if (data != null)
			{
				DeserializeAndMerge(data);
			}
		}

		private void InitProfiles()
		{
			List<PlayerCar> list = m_model.QueryAll<PlayerCar>();
			foreach (PlayerCar item in list)
			{
				if (!m_profilePerCar.ContainsKey(item.id))
				{
					// Cars without a saved choice get a default profile.
					int? defaultProfileIdByCar = GetDefaultProfileIdByCar(item.id);
					if (!defaultProfileIdByCar.HasValue)
					{
						throw new Exception($"can't find default profile for car id - {item.id}");
					}
					m_profilePerCar.Add(item.id, defaultProfileIdByCar.Value);
				}
			}
			using Dictionary<int, ProfilesInfo.Profile>.Enumerator enumerator2 = m_profilesInfo.profiles.GetEnumerator();
			while (enumerator2.MoveNext())
			{
				KeyValuePair<int, ProfilesInfo.Profile> current2 = enumerator2.Current;
				ProfilesInfo.Profile value = current2.Value;
				int key = current2.Key;
				// The dictionary key is the authority. A profile whose stored id differs is
				// rewritten, so key 12 holding id 7 becomes id 12.
				if (key != value.id)
				{
					Debug.LogWarning($"Wrong profile for id: {key} =! {value.id}, fixed!");
					value.FixId(key);
				}
			}
		}

		/// <summary>
		/// Picks the car's first profile that isn't defaultLocked. If all are locked it takes the
		/// first one, and it returns null if the car has none. For example, [locked 4, open 9]
		/// gives 9 and [locked 4] gives 4.
		/// </summary>
		private int? GetDefaultProfileIdByCar(int carId)
		{
			List<PlayerCarProfile> profiles = m_model.QueryRecordsByColumnValue<PlayerCarProfile>("carId", carId, (PlayerCarProfile x) => x.carId == carId);
			foreach (PlayerCarProfile item in profiles)
			{
				if (!item.defaultLocked)
				{
					return item.id;
				}
			}
			foreach (PlayerCarProfile item2 in profiles)
			{
				return item2.id;
			}
			return null;
		}

		public CarVilylsInfo GetVinylsInfoForCar(int carId)
		{
			CarVilylsInfo value = null;
			// A missing preset is created and stored without a save, so it persists only with the
			// next Save.
			if (!m_carVinylPreset.TryGetValue(carId, out value))
			{
				value = new CarVilylsInfo();
				m_carVinylPreset.Add(carId, value);
			}
			return value;
		}

		public CarVisualManager.VisualSettings GetVisualForCar(int carId)
		{
			// An unknown car id logs an error and yields null, which callers must handle.
			if (m_carVisualSettingsData.ContainsKey(carId))
			{
				return m_carVisualSettingsData[carId];
			}
			Debug.LogError($"GetVisual wrong carId:{carId} for carVisualSettingsData[{m_carVisualSettingsData.Count}]");
			return null;
		}

		public void SetVisualForCar(int carId, CarVisualManager.VisualSettings settings)
		{
			m_carVisualSettingsData[carId] = settings;
			// Any pending remote write is cancelled so that this save stays local.
			m_needWriteToRemote = false;
			Save();
		}

		public int GetProfileIdForCar(int carId)
		{
			if (m_profilePerCar.ContainsKey(carId))
			{
				return m_profilePerCar[carId];
			}
			Debug.LogError($"GetProfile wrong carId:{carId} for profilePerCar[{m_profilePerCar.Count}]");
			// Unknown cars get 0 after the error is logged.
			return 0;
		}

		public void SetProfilePerCar(int carId, int profileId)
		{
			// carId must already be present, because the indexer throws otherwise. An unchanged
			// value skips the save.
			if (m_profilePerCar[carId] != profileId)
			{
				m_profilePerCar[carId] = profileId;
				Save();
			}
		}

		public ProfilesInfo.Profile GetProfileInfo(int profileId)
		{
			ProfilesInfo.Profile value = null;
			if (!m_profilesInfo.profiles.TryGetValue(profileId, out value))
			{
				value = new ProfilesInfo.Profile(profileId);
				m_profilesInfo.profiles.Add(profileId, value);
			}
			return value;
		}

		public void SetProfileInfo(int profileId, ProfilesInfo.Profile info)
		{
			m_profilesInfo.profiles.Remove(profileId);
			// A profile stored with no controllers is marked forceDefault so that
			// CreateProfilesInfoList still includes it.
			info.forceDefault = info.controllers.Count == 0;
			m_profilesInfo.profiles.Add(profileId, info);
			Save();
		}

		public List<ProfilesInfo.Profile> CreateProfilesInfoList()
		{
			// Copies the profiles and keeps those with controllers or forceDefault. Empty profiles
			// without forceDefault are left out.
			return new List<ProfilesInfo.Profile>(m_profilesInfo.profiles.Values).FindAll((ProfilesInfo.Profile x) => x.controllers.Count > 0 || x.forceDefault);
		}

		public void SetProfilesInfoList(List<ProfilesInfo.Profile> list)
		{
			// Replaces each profile under its own id. Nothing is saved here.
			foreach (ProfilesInfo.Profile item in list)
			{
				m_profilesInfo.profiles.Remove(item.id);
				m_profilesInfo.profiles.Add(item.id, item);
			}
		}
	}
}
