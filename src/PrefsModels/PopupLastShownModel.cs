using System;
using System.Collections.Generic;
using SimpleJSON;

namespace PrefsModels
{
	public class PopupLastShownModel : BasePrefsModel
	{
		// <popup type, last shown time>
		[JsonSerialize]
		private Dictionary<string, DateTime> m_data = new Dictionary<string, DateTime>();

		/// <summary>
		/// A popup that was never shown returns DateTime.MinValue, which is older than any real
		/// date.
		/// </summary>
		public DateTime GetPopupLastShownDate(string popupType)
		{
			if (m_data.TryGetValue(popupType, out var data))
				return data;

			return DateTime.MinValue;
		}

		// Saves the current time as the last shown time and returns the last shown time
		public DateTime UpdatePopupLastShownDate(string popupType)
		{
			// Stored in local time, not UTC.
			var now = DateTime.Now;
			m_data[popupType] = now;
			Save();
			return now;
		}
	}
}
