/*
 * Keeps user-placed free-camera positions per track, keyed by the global prefs' lastTrackId, and
 * saves them with the prefs. UpdateCameras overwrites the current track's list with the given
 * positions, and GetCameras returns that list.
 */
using System.Collections.Generic;
using UnityEngine;
using DI;
using SimpleJSON;

namespace PrefsModels
{
	public class PrefsModelCustomCameras : BasePrefsModel
	{
		public class CameraDescriptor
		{
			public Vector3	position;
		}

		private GamePrefs m_prefs;
		
		// <track_id, CameraDescriptor>
		public Dictionary<int, List<CameraDescriptor>> cameras = new Dictionary<int, List<CameraDescriptor>>();

		public PrefsModelCustomCameras()
		{
			m_prefs = DependencyInjector.Resolve<GamePrefs>();
		}

		public void UpdateCameras(List<FreeCamItemViewModel> list)
		{
			int key = m_prefs.globals.lastTrackId;
			// A value of -1 means no track, so the update is dropped with a warning.
			if (key == -1)
			{
				GameLog.Print(AlertLevel.Warning, GameLog.Modules.CustomCameras, "UpdateCameras: Unknown track "+key);
				return;
			}

			List <CameraDescriptor> value;
			// An existing list is cleared and refilled in place, so references from GetCameras see
			// the new positions.
			if (!cameras.TryGetValue(key, out value))
			{
				value = new List<CameraDescriptor>();

				cameras.Add(key, value);
			}
			else
				value.Clear();

			foreach (var item in list)
				value.Add(new CameraDescriptor{ position = item.position });

			Save();
		}
		
		public List<CameraDescriptor> GetCameras()
		{
			int key = m_prefs.globals.lastTrackId;
			if (key == -1)
			{
				GameLog.Print(AlertLevel.Warning, GameLog.Modules.CustomCameras, $"GetCameras: Unknown track {key}");
				return null;
			}

			// Returns null when the track has no saved cameras; otherwise returns the stored list
			// itself, not a copy.
			if (!cameras.TryGetValue(key, out var value))
				return null;

			return value;
		}
	}
}
