using System.Collections;
using System.Collections.Generic;
using PrefsModels;

// The player's saved progress: every prefs model. A DI service; the start registers it, then runs InitCoroutine
// (Overlay.PreparePlayer yields it) before anything reads the models.
[SimpleJSON.JsonIgnore]
public class GamePrefs
{
    // The prefs the last InitCoroutine built (the one the game stop flushes).
    private static GamePrefs s_active;

    private readonly List<BasePrefsModel> m_models = new List<BasePrefsModel>();

    public GlobalModel globals { get; private set; }
    public GraphicSettings graphics { get; private set; }
    public MoneyModel money { get; private set; }
    public PlayerProfileModel playerProfile { get; private set; }
    public GameStatsModel stats { get; private set; }
    public LocksModel locks { get; private set; }
    public CarSettingsModel carSettings { get; private set; }
    public GameEventsModel eventsData { get; private set; }
    public PopupLastShownModel popupLastShown { get; private set; }
    public PrefsModelCustomCameras customCameras { get; private set; }
    public UIMultiplayerModel multiplayerUI { get; private set; }

    // Reward multipliers (events, promotions); 1 = none.
    public float coinsFactor { get; set; } = 1f;
    public float expFactor { get; set; } = 1f;

    public bool isReady { get; private set; }

    // Builds and loads the models in dependency order: each is created, loaded and post-loaded, then every
    // model is started. Models resolve GamePrefs and DB.BaseModel through DI while they are built.
    public IEnumerator InitCoroutine()
    {
        isReady = false;
        if (s_active == this)
        {
            // A restart: the models of the previous run are written before they are replaced (the session's play
            // time, then the saves still queued).
            FlushSaves(null);
        }
        else
        {
            // The first start: saves queued by models of another GamePrefs are not this player's.
            BasePrefsModel.ForgetQueuedSaves();
        }
        s_active = this;
        m_models.Clear();
        // The models resolve GamePrefs while they are built: it must be this one (also on a restart).
        DI.DependencyInjector.Register(this);

        globals = Create<GlobalModel>();
        yield return null;
        graphics = Create<GraphicSettings>();
        money = Create<MoneyModel>();
        yield return null;
        playerProfile = Create<PlayerProfileModel>();
        stats = Create<GameStatsModel>();
        yield return null;
        locks = Create<LocksModel>();
        yield return null;
        carSettings = Create<CarSettingsModel>();
        yield return null;
        eventsData = Create<GameEventsModel>();
        popupLastShown = Create<PopupLastShownModel>();
        customCameras = Create<PrefsModelCustomCameras>();
        multiplayerUI = Create<UIMultiplayerModel>();

        foreach (BasePrefsModel model in m_models)
        {
            model.Start();
        }

        // Saves queued while locked must not be lost when the game stops.
        GameEvents.OnGameEngineStop -= FlushSaves;
        GameEvents.OnGameEngineStop += FlushSaves;

        isReady = true;
    }

    private T Create<T>() where T : BasePrefsModel, new()
    {
        var model = new T();
        model.Load();
        model.PostLoad();
        m_models.Add(model);
        return model;
    }

    // The saved data was cleared (GameConsole.TakeAll): the models of this run and their queued saves belong to no one now,
    // the next start writes none of them.
    public static void Forget()
    {
        s_active = null;
        BasePrefsModel.ForgetQueuedSaves();
    }

    private static void FlushSaves(GameEvents.EventInfo e)
    {
        if (s_active != null && s_active.stats != null)
        {
            s_active.stats.Save();
        }
        BasePrefsModel.SaveAllQueries(false);
    }

    public static implicit operator bool(GamePrefs prefs)
    {
        return prefs != null;
    }
}
