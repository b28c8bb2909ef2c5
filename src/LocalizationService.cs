using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

// Language tables: src/Resources/Localization/<file>.json (key -> text), listed in languages.json. The current
// language is the one chosen with SetLanguage (kept in PlayerPrefs), else the system language, else English.
// A key missing from the current table falls back to English, then to the key itself.
// SetLanguage fetches the table into the local cache; it is used from the next load (ClearData, done on restart).
public static class LocalizationService
{
    public class LanguageMeta
    {
        public SystemLanguage languageType;
        public string title;
        public string file;
    }

    private const string ResourcesFolder = "Localization/";
    private const string LanguagePrefsKey = "language";
    private const string CacheFolderName = "Localization";

    private static List<LanguageMeta> m_languages;
    private static LanguageMeta m_current;
    private static Dictionary<string, string> m_table;
    private static Dictionary<string, string> m_english;

    public static LanguageMeta languageMeta
    {
        get
        {
            EnsureLoaded();
            return m_current;
        }
    }

    public static List<LanguageMeta> allLanguagesMeta
    {
        get
        {
            LoadLanguages();
            return m_languages;
        }
    }

    public static string Localize(string key)
    {
        if (string.IsNullOrEmpty(key))
            return string.Empty;

        EnsureLoaded();
        string text;
        if (m_table.TryGetValue(key, out text))
            return text;
        if (m_english != null && m_english.TryGetValue(key, out text))
            return text;
        return key;
    }

    public static bool IsKeyExist(string key)
    {
        if (string.IsNullOrEmpty(key))
            return false;
        EnsureLoaded();
        return m_table.ContainsKey(key) || (m_english != null && m_english.ContainsKey(key));
    }

    // Fetches the language's table (asynchronously) and makes it the language of the next load.
    // done(false): the table could not be fetched.
    public static void SetLanguage(SystemLanguage language, Action<bool> done)
    {
        TimeController.StartNow(FetchLanguage(language, done));
    }

    // Drops the loaded tables: the next text is read in the chosen language.
    public static void ClearData()
    {
        m_table = null;
        m_english = null;
        m_current = null;
    }

    // Forgets the fetched tables and the chosen language.
    public static void ClearLocalizationCache()
    {
        string folder = CacheFolder();
        try
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
        catch (IOException e)
        {
            GameLog.Print(AlertLevel.Warning, "Localization", "cache not cleared: " + e.Message);
        }
        PlayerPrefs.DeleteKey(LanguagePrefsKey);
        ClearData();
    }

    private static IEnumerator FetchLanguage(SystemLanguage language, Action<bool> done)
    {
        yield return null;

        LanguageMeta meta = FindMeta(language);
        string text = meta != null ? ReadResource(meta.file) : null;
        bool ok = text != null && ParseTable(text) != null;
        if (ok)
        {
            try
            {
                Directory.CreateDirectory(CacheFolder());
                File.WriteAllText(CachePath(meta.file), text);
            }
            catch (IOException e)
            {
                GameLog.Print(AlertLevel.Warning, "Localization", "table not cached: " + e.Message);
            }
            PlayerPrefs.SetString(LanguagePrefsKey, language.ToString());
            PlayerPrefs.Save();
        }
        else
        {
            GameLog.Print(AlertLevel.Error, "Localization", "no language table for " + language);
        }

        if (done != null)
            done(ok);
    }

    private static void EnsureLoaded()
    {
        if (m_table != null)
            return;

        LoadLanguages();
        m_current = ChooseLanguage();
        m_table = LoadTable(m_current) ?? new Dictionary<string, string>();
        m_english = m_current.languageType == SystemLanguage.English ? null : LoadTable(FindMeta(SystemLanguage.English));
        GameLog.Print(AlertLevel.Notify, "Localization", "language " + m_current.languageType + ", " + m_table.Count + " texts");
    }

    private static LanguageMeta ChooseLanguage()
    {
        SystemLanguage chosen;
        if (PlayerPrefs.HasKey(LanguagePrefsKey) && Enum.TryParse(PlayerPrefs.GetString(LanguagePrefsKey), out chosen) && FindMeta(chosen) != null)
            return FindMeta(chosen);

        LanguageMeta system = FindMeta(Application.systemLanguage);
        if (system != null)
            return system;

        return FindMeta(SystemLanguage.English) ?? m_languages[0];
    }

    private static void LoadLanguages()
    {
        if (m_languages != null)
            return;

        m_languages = new List<LanguageMeta>();
        string text = ReadResource("languages");
        if (text != null)
        {
            using (JsonDocument doc = JsonDocument.Parse(text))
            {
                foreach (JsonElement item in doc.RootElement.EnumerateArray())
                {
                    SystemLanguage type;
                    if (!Enum.TryParse(item.GetProperty("language").GetString(), out type))
                        continue;
                    m_languages.Add(new LanguageMeta
                    {
                        languageType = type,
                        title = item.GetProperty("title").GetString(),
                        file = item.GetProperty("file").GetString()
                    });
                }
            }
        }
        if (m_languages.Count == 0)
            m_languages.Add(new LanguageMeta { languageType = SystemLanguage.English, title = "English", file = "en" });
    }

    private static LanguageMeta FindMeta(SystemLanguage language)
    {
        LoadLanguages();
        return m_languages.Find(l => l.languageType == language);
    }

    private static Dictionary<string, string> LoadTable(LanguageMeta meta)
    {
        if (meta == null)
            return null;

        string text = null;
        string cached = CachePath(meta.file);
        if (File.Exists(cached))
            text = File.ReadAllText(cached);
        if (text == null)
            text = ReadResource(meta.file);

        Dictionary<string, string> table = text != null ? ParseTable(text) : null;
        if (table == null)
            GameLog.Print(AlertLevel.Error, "Localization", "language table '" + meta.file + "' not found");
        return table;
    }

    private static Dictionary<string, string> ParseTable(string text)
    {
        try
        {
            return JsonSerializer.Deserialize<Dictionary<string, string>>(text);
        }
        catch (JsonException e)
        {
            GameLog.Print(AlertLevel.Error, "Localization", "bad language table: " + e.Message);
            return null;
        }
    }

    private static string ReadResource(string name)
    {
        TextAsset asset = Resources.Load<TextAsset>(ResourcesFolder + name);
        return asset != null ? asset.text : null;
    }

    private static string CacheFolder()
    {
        return Path.Combine(Application.persistentDataPath, CacheFolderName);
    }

    private static string CachePath(string file)
    {
        return Path.Combine(CacheFolder(), file + ".json");
    }
}
