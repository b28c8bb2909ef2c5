/*
 * Accumulates the experience points earned during one race and credits them to the player profile.
 * Start subscribes to global race events (load, drift, cup, end), and each one adds to a protected
 * running total and, in parallel, to a per-source breakdown. Update adds a one-time multiplayer
 * start bonus after a delay. Awake must run first to bind the network stats. The overlay-ready
 * callback must fire before any event handler or Apply runs, because settings and prefs are only
 * resolved there. Apply scales the total by the profile's exp factor, adds it to the profile and
 * resets all per-race state.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DB;
using DB.Meta;
using DI;
using SyncMultiplayer;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using static GameOverlay.Overlay;

public class GameExpController : MonoBehaviour
{
    public enum ExpSource
    {
        Drift,
        Race,
        Time,
        Cup,
        XDS
    }

    /// <summary>
    /// Seconds of unscaled time a multiplayer session must last after race load before the start
    /// bonus in Update and the end bonus in the race-end handler are granted.
    /// </summary>
    private const float TIME_FOR_START_MP = 60;
    private GlobalGameSettings.ExpSettings m_settings;
    private GamePrefs m_prefs;
    private NetworkGameStats m_networkStats;
    /// <summary>
    /// Obscured integer holding the unscaled exp earned so far in the current race; Apply resets it
    /// and a cancelled single-player race zeroes it.
    /// </summary>
    private ObscuredInt m_raceExp;
    /// <summary>
    /// Starts true so Update grants no start bonus until a race load clears it; race end sets it
    /// back so the bonus cannot arrive after the race is over.
    /// </summary>
    private bool m_expForStartTaken = true;
    private bool m_isMultiplayer = false;
    private float m_giveExpForStartTime;
    /// <summary>
    /// Per-source breakdown kept beside m_raceExp; only Apply clears it.
    /// </summary>
    private Dictionary<ExpSource, int> m_expBySources = new Dictionary<ExpSource, int>();

    public int raceExp
    {
        // In multiplayer the network stats xp is added after scaling by the exp factor, e.g.
        // m_raceExp 100, factor 1.5, xp 40 gives 100 + 60 = 160; m_raceExp itself is not scaled
        // here.
        get { return m_raceExp + (m_isMultiplayer ? (int)(m_prefs.expFactor * m_networkStats.xp) : 0); }
    }

    private void Awake()
    {
        m_networkStats = NetworkController.InstanceGame.stats;
        // Re-encrypts the obscured value with a fresh key before any exp is stored in it.
        m_raceExp.ApplyNewCryptoKey();
        // Settings and prefs are assigned only once the overlay is ready, so handlers and Apply
        // depend on this callback having run.
        GameOverlay.Overlay.OnReady += OnOverlayReady;
    }

    private void OnOverlayReady()
    {
        m_settings = DependencyInjector.Resolve<BaseModel>().GetSingle<GlobalGameSettings>().expSettings;
        m_prefs = DependencyInjector.Resolve<GamePrefs>();
    }

    public void Apply()
    {
        // The factor is applied once here and truncated toward zero, e.g. 25 exp at factor 1.5
        // yields 37.
        var exp = (int)(m_raceExp * m_prefs.expFactor);

        m_prefs.playerProfile.exp += exp;

        m_raceExp = 0;
        m_expBySources.Clear();
        // Network stats are cleared together with the totals so the next multiplayer session
        // starts counting from zero.
        m_networkStats.Clear();
        // Runs after the exp is added so that features for any level reached by this award get
        // unlocked.
        m_prefs.playerProfile.UnlockNewLevelFeatures();

        GameAnalyticsService.EarnExp(exp);
    }

    public void Update()
    {
        // Grants the multiplayer start bonus once, only after TIME_FOR_START_MP unscaled seconds
        // have passed since race load and only while the race is still running.
        if(!m_expForStartTaken && m_isMultiplayer && Time.unscaledTime > m_giveExpForStartTime)
        {
            m_expForStartTaken = true;
            m_raceExp += m_settings.mp_raceStart;
            AddExpToSource(ExpSource.Race, m_settings.mp_raceStart);
            GameLog.Print(AlertLevel.Notify, "PlayerProfile", "(exp) exp for race start, exp is " + m_raceExp, null);
        }
    }

    public int GetExpBySource(ExpSource source)
    {
        int result = 0;
        // TryGetValue leaves result at 0 for a source that was never recorded.
        m_expBySources.TryGetValue(source, out result);
        return result;
    }

    public void SetExpBySource(ExpSource source, int amount)
    {
        int current = 0;

        if(!m_expBySources.TryGetValue(source, out current))
        {
            m_expBySources.Add(source, amount);
        }
        else
        {
            m_expBySources[source] = amount;
        }
    }

    public void AddExpToSource(ExpSource source, int amount)
    {
        int current = 0;

        // The first call for a source stores the amount; later calls accumulate, e.g. Race 10 then
        // 5 gives 15.
        if(!m_expBySources.TryGetValue(source, out current))
        {
            m_expBySources.Add(source, amount);
        }
        else
        {
            m_expBySources[source] = current + amount;
        }
    }

    public void HandleXDSFinishRace(int exp)
    {
        // XDS finish exp goes into both the running total and its own source bucket, like the
        // event-driven exp.
        m_raceExp += exp;

        AddExpToSource(ExpSource.XDS, exp);
    }

    private void Start()
    {
        // Each race load re-arms the start bonus and decides multiplayer mode: from the loading
        // state's race mode while loading, otherwise from whether the main state is the networked
        // freeride state.
        GameEvents.OnRaceLoaded.Subscribe(GameEventFlag.Global, (e) =>
        {
            m_expForStartTaken = false;

            if(States.current is LoadRaceState)
            {
                m_isMultiplayer = (States.current as LoadRaceState).currentRaceMode == RaceMode.NetworkFreeride;
            }
            else
            {
                m_isMultiplayer = States.mainCurrent is SyncNetFreerideRaceModeState;
            }

            m_giveExpForStartTime = Time.unscaledTime + TIME_FOR_START_MP;

            // Single-player replaces the total with the start award, dropping anything left over;
            // multiplayer keeps it and waits for the delayed bonus in Update.
            if(!m_isMultiplayer)
            {
                m_raceExp = m_settings.raceStart;
                AddExpToSource(ExpSource.Race, m_settings.raceStart);
            }

            GameLog.Print(AlertLevel.Notify, "PlayerProfile", "(exp) race start, exp is " + m_raceExp, null);
        });

        GameEvents.OnDriftExpEarned.Subscribe(GameEventFlag.Global, (e) =>
        {
            // Non-positive drift values are ignored; positive ones are rounded to the nearest
            // integer, e.g. 12.6 becomes 13.
            if(e.expPoints > 0)
            {
                var amount = Mathf.RoundToInt(e.expPoints);

                m_raceExp += amount;
                AddExpToSource(ExpSource.Drift, amount);

                GameLog.Print(AlertLevel.Notify, "PlayerProfile", "(exp " + amount + ") drift taken, exp is " + m_raceExp, null);
            }
        });

        GameEvents.OnRaceCupEarned.Subscribe(GameEventFlag.Global, (e) =>
        {
            int amount = 0;

            // Cup index 1 to 3 maps to gold, silver and bronze; any other index adds 0 but still
            // records the Cup source.
            switch(e.cupIndex)
            {
                case 1:
                    amount = m_settings.gold;
                    break;
                case 2:
                    amount = m_settings.silver;
                    break;
                case 3:
                    amount = m_settings.bronze;
                    break;

            }

            m_raceExp += amount;
            AddExpToSource(ExpSource.Cup, amount);
        });

        GameEvents.OnRaceEnd.Subscribe(GameEventFlag.Global, (e) =>
        {
            // Cancels a pending multiplayer start bonus now that the race has ended.
            m_expForStartTaken = true;

            if(e != null)
            {
                // A cancelled single-player race discards the total and returns before any
                // participation award.
                if(!e.isCompleted && !m_isMultiplayer)
                {
                    GameLog.Print(AlertLevel.Notify, "PlayerProfile", "(exp) race canceled, exp is discarded [" + m_raceExp + "]", null);
                    m_raceExp = 0;
                    return;
                }
                else if(m_isMultiplayer)
                {
                    m_networkStats.SendUserActiveSignal();
                    // Multiplayer time exp counts active seconds, meaning time since game start
                    // minus idle time, times the per-second rate, e.g. (400 - 100 - 50) * 0.2 =
                    // 50.
                    var xp = Mathf.RoundToInt((Time.unscaledTime - m_networkStats.gameStart - m_networkStats.badTime) * m_settings.elapsedPerSecond);
                    m_raceExp += xp;
                    AddExpToSource(ExpSource.Time, xp);

                    if(e.award != null)
                    {
                        GameLog.Print(AlertLevel.Notify, "PlayerProfile", "(exp) race finished, exp for time (" + e.award.raceTimeSpent + ") spent is " + xp, null);
                    }

                    GameLog.Print(AlertLevel.Notify, "PlayerProfile", "(exp) idle time is " + m_networkStats.badTime, null);
                }
                else if(e.award != null)
                {
                    // Single-player time exp rewards the time remaining, e.g. 30 s left at 2 per
                    // second gives 60.
                    var xp = Mathf.RoundToInt(e.award.raceTimeLeft * m_settings.estimatePerSecond);
                    m_raceExp += xp;
                    AddExpToSource(ExpSource.Time, xp);
                    GameLog.Print(AlertLevel.Notify, "PlayerProfile", "(exp) race finished, exp for time (" + e.award.raceTimeLeft + ") left is " + xp, null);
                }
            }

            // exp for race participation
            if(m_isMultiplayer)
            {
                // The multiplayer participation award requires the same minimum session length as
                // the start bonus; a null event still reaches this award.
                if(Time.unscaledTime > m_giveExpForStartTime)
                {
                    m_raceExp += m_settings.mp_raceEnd;
                    AddExpToSource(ExpSource.Race, m_settings.mp_raceEnd);
                }
            }
            else
            {
                m_raceExp += m_settings.raceEnd;
                AddExpToSource(ExpSource.Race, m_settings.raceEnd);
            }

            GameLog.Print(AlertLevel.Notify, "PlayerProfile", "(exp) race finished, exp is " + m_raceExp, null);
        });
    }
}
