using System;
using System.Collections.Generic;
using SimpleJSON;

// A dictionary kept as one JSON value in CryptoPlayerPrefs under `prefsKey`; read at construction,
// written by Save(). A missing key reads as default(TValue).
public class PlayerPrefsDictionary<TKey, TValue>
{
    private readonly string m_prefsKey;
    private Dictionary<TKey, TValue> m_data = new Dictionary<TKey, TValue>();

    public PlayerPrefsDictionary(string prefsKey)
    {
        m_prefsKey = prefsKey;
        Load();
    }

    public TValue this[TKey key]
    {
        get { return m_data.TryGetValue(key, out TValue value) ? value : default(TValue); }
        set { m_data[key] = value; }
    }

    public int Count
    {
        get { return m_data.Count; }
    }

    public IEnumerable<TKey> Keys
    {
        get { return m_data.Keys; }
    }

    public bool ContainsKey(TKey key)
    {
        return m_data.ContainsKey(key);
    }

    public bool Remove(TKey key)
    {
        return m_data.Remove(key);
    }

    public void Load()
    {
        m_data = new Dictionary<TKey, TValue>();
        string json = CryptoPlayerPrefs.GetString(m_prefsKey, null);
        if (string.IsNullOrEmpty(json))
        {
            return;
        }
        try
        {
            m_data = JSON.Parse<Dictionary<TKey, TValue>>(json) ?? new Dictionary<TKey, TValue>();
        }
        catch (Exception ex)
        {
            GameLog.Print(AlertLevel.Error, "Prefs", m_prefsKey + ": saved values are damaged, starting empty (" + ex.Message + ")");
        }
    }

    public void Save()
    {
        CryptoPlayerPrefs.SetString(m_prefsKey, JSON.Serialize(m_data));
        CryptoPlayerPrefs.Save();
    }

    // Empties the dictionary and its saved value.
    public void Clear()
    {
        m_data.Clear();
        Save();
    }
}
