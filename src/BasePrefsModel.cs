using System;
using System.Collections.Generic;
using SimpleJSON;

// A saved part of the player's progress. The model's fields (see SimpleJSON's binding rules) are kept as JSON in
// CryptoPlayerPrefs under a key per model type, with a reserve copy written beside it on every save.
// Load: an unreadable save (missing, undecryptable or not JSON) is restored from the reserve copy; when both read
// but the model's own check (CompareRecovePrefs) says they disagree, the reserve copy wins too.
// Saves are dropped until the model is loaded (isSaveAllowed), and queued while saves are locked (LockSaves).
public abstract class BasePrefsModel
{
    private const string KEY_PREFIX = "prefs_";
    private const string RESERVE_SUFFIX = "_reserve";
    private const string BACKUP_SUFFIX = "_backup_";

    private static bool s_savesLocked;
    private static readonly List<BasePrefsModel> s_queuedSaves = new List<BasePrefsModel>();

    [JsonIgnore]
    protected IStorageSystem m_storageSystem;

    [JsonIgnore]
    private bool m_isSaveAllowed;

    protected BasePrefsModel()
    {
        m_storageSystem = GameOverlay.Overlay.CreateStorageSystem();
    }

    protected bool isSaveAllowed
    {
        get { return m_isSaveAllowed; }
        set { m_isSaveAllowed = value; }
    }

    public string storageKey
    {
        get { return KEY_PREFIX + GetType().Name; }
    }

    private string reserveKey
    {
        get { return storageKey + RESERVE_SUFFIX; }
    }

    public static bool savesLocked
    {
        get { return s_savesLocked; }
    }

    // Locked: saves wait in a queue. Unlocking writes the queue.
    public static void LockSaves(bool lockSaves = true)
    {
        s_savesLocked = lockSaves;
        if (!lockSaves)
        {
            SaveAllQueries(false);
        }
    }

    // Writes every queued save now; `unlock` also lifts the lock.
    public static void SaveAllQueries(bool unlock)
    {
        if (unlock)
        {
            s_savesLocked = false;
        }
        BasePrefsModel[] queued = s_queuedSaves.ToArray();
        s_queuedSaves.Clear();
        foreach (BasePrefsModel model in queued)
        {
            model.WriteNow();
        }
    }

    // Drops the queue and the lock (a new set of models starts).
    public static void ForgetQueuedSaves()
    {
        s_queuedSaves.Clear();
        s_savesLocked = false;
    }

    public virtual void Load()
    {
        string main = CryptoPlayerPrefs.GetString(storageKey, null);
        string reserve = CryptoPlayerPrefs.GetString(reserveKey, null);
        bool rewrite = false;

        string error = null;
        bool loaded = !string.IsNullOrEmpty(main) && TryRead(main, this, out error);
        if (!loaded)
        {
            if (!string.IsNullOrEmpty(main) || CryptoPlayerPrefs.HasKey(storageKey))
            {
                GameLog.Print(AlertLevel.Error, "Prefs", GetType().Name + ": the save is damaged (" + (error ?? "unreadable") + ")");
            }
            if (!string.IsNullOrEmpty(reserve) && TryRead(reserve, this, out error))
            {
                GameLog.Print(AlertLevel.Warning, "Prefs", GetType().Name + ": restored from the reserve copy");
                rewrite = true;
            }
        }
        else if (!string.IsNullOrEmpty(reserve) && reserve != main)
        {
            BasePrefsModel reserveModel = (BasePrefsModel)Activator.CreateInstance(GetType());
            if (!TryRead(reserve, reserveModel, out error))
            {
                rewrite = true;
            }
            else if (!CompareRecovePrefs(reserveModel))
            {
                GameLog.Print(AlertLevel.Warning, "Prefs", GetType().Name + ": the save disagrees with its reserve copy, restoring the reserve copy");
                TryRead(reserve, this, out error);
                rewrite = true;
            }
        }

        isSaveAllowed = true;
        if (rewrite)
        {
            WriteNow();
        }
    }

    // Called once the fields are read (or left at their defaults for a new player).
    public virtual void PostLoad()
    {
    }

    // Called once every model of GamePrefs exists.
    public virtual void Start()
    {
    }

    public virtual void Save()
    {
        if (!isSaveAllowed)
        {
            return;
        }
        if (s_savesLocked)
        {
            if (!s_queuedSaves.Contains(this))
            {
                s_queuedSaves.Add(this);
            }
            return;
        }
        WriteNow();
    }

    // Back to a new player's values, saved.
    public virtual void Reset()
    {
        var fresh = (BasePrefsModel)Activator.CreateInstance(GetType());
        JSON.Parse(JSON.Serialize(fresh), this, false);
        Save();
    }

    public virtual void MakeBackup(string date)
    {
        CryptoPlayerPrefs.SetString(storageKey + BACKUP_SUFFIX + date, JSON.Serialize(this));
        CryptoPlayerPrefs.Save();
    }

    public virtual void Restore(string date)
    {
        string json = CryptoPlayerPrefs.GetString(storageKey + BACKUP_SUFFIX + date, null);
        if (string.IsNullOrEmpty(json) || !TryRead(json, this, out string error))
        {
            GameLog.Print(AlertLevel.Error, "Prefs", GetType().Name + ": no usable backup of " + date);
            return;
        }
        Save();
    }

    protected virtual void DoRealSave(string json)
    {
        CryptoPlayerPrefs.SetString(storageKey, json);
        CryptoPlayerPrefs.SetString(reserveKey, json);
        CryptoPlayerPrefs.Save();
    }

    // Whether this model agrees with its reserve copy; true keeps this one.
    protected virtual bool CompareRecovePrefs(BasePrefsModel reserveModel)
    {
        return true;
    }

    private void WriteNow()
    {
        string json;
        try
        {
            json = JSON.Serialize(this);
        }
        catch (Exception ex)
        {
            GameLog.Print(AlertLevel.Error, "Prefs", GetType().Name + ": save failed: " + ex.Message);
            return;
        }
        DoRealSave(json);
    }

    private static bool TryRead(string json, BasePrefsModel target, out string error)
    {
        try
        {
            JSON.Parse(json, target, false);
            error = null;
            return true;
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return false;
        }
    }
}
