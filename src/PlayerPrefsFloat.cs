using System;
using UnityEngine;

// A float kept in PlayerPrefs under its own key.
[Serializable]
public class PlayerPrefsFloat
{
    public string key = "";
    public float defaultValue;

    public PlayerPrefsFloat()
    {
    }

    public PlayerPrefsFloat(string key, float defaultValue = 0f)
    {
        this.key = key;
        this.defaultValue = defaultValue;
    }

    public float value
    {
        get { return string.IsNullOrEmpty(key) ? defaultValue : PlayerPrefs.GetFloat(key, defaultValue); }
        set
        {
            if (!string.IsNullOrEmpty(key))
            {
                PlayerPrefs.SetFloat(key, value);
            }
        }
    }

    public static implicit operator float(PlayerPrefsFloat item)
    {
        return item == null ? 0f : item.value;
    }
}
