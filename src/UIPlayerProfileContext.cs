using Binding;
using Binding.Base;
using DB;
using DB.Meta;
using GameOverlay;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
#if ENABLE_STEAMWORKS_NET
#endif
using UnityEngine.UI;

[GameHotkeyBlockerAttribute]
public class UIPlayerProfileContext : Binding.Base.BaseBindingBehaviourTarget
{
    [DI.Dependency]
    GamePrefs m_prefs;

    [DI.Dependency]
    BaseModel m_model;

    public readonly Property<Texture> avatar = new Binding.TextureProperty();
    public readonly StringProperty playerName = new StringProperty();
    public readonly IntProperty playerMoney = new IntProperty();
    public readonly StringProperty playerLevel = new StringProperty();
    public readonly StringProperty playerExp = new StringProperty();
    public readonly FloatProperty playerExpBar = new FloatProperty();
    public readonly StringProperty carCount = new StringProperty();
    public readonly StringProperty trackCount = new StringProperty();
    public readonly IntProperty driftRacesCount = new IntProperty();
    public readonly IntProperty timeattackRacesCount = new IntProperty();
    public readonly IntProperty maxPointsPerRace = new IntProperty();
    public readonly IntProperty maxPointsPerDrift = new IntProperty();
    public readonly IntProperty averagePoints = new IntProperty();
    public readonly IntProperty timeRacesCount = new IntProperty();
    public readonly IntProperty mpRacesCount = new IntProperty();
    public readonly IntProperty goldCups = new IntProperty();
    public readonly IntProperty silverCups = new IntProperty();
    public readonly IntProperty bronzeCups = new IntProperty();
    public readonly StringProperty cupsCount = new StringProperty();
    public readonly StringProperty timeInGame = new StringProperty();
    public readonly StringProperty traveledKm = new StringProperty();
    public readonly StringProperty traveledInDriftKm = new StringProperty();
    public readonly StringProperty driftScoreAggregate = new StringProperty();
    public readonly StringProperty mpWins = new StringProperty();
    public readonly StringProperty mpFriendWins = new StringProperty();
    public readonly BoolProperty subsVisible = new BoolProperty(false);
    public readonly BoolProperty subsActive = new BoolProperty(false);
    public readonly StringProperty subsStatus = new StringProperty();

    public CarUsageStatisticsList m_carStatsController;

    protected override void OnActivate()
    {
        base.OnActivate();

        HideTopPanel();

        if(!owner.IsActive<UIBackgroundContext>())
        {
            owner.Add<UIBackgroundContext>();
        }   

        BringForwardByDepth();
        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.player_profile_wnd.Localized());
        ShowBottomPanel(
            new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = OnClickClose },
            new ActionHintData { hint = LocalizationKeys.reset_player_progess.Localized(), type = GameInput.ActionType.NavBtnExpand, action = OnClickResetStats });

        avatar.value = GameManager.GetMainPlayerAvatarNotNull();
        playerName.value = UIUtils.ConvertNGUIColorToRich(m_prefs.playerProfile.name);
        playerMoney.value = m_prefs.money.coins;
        int allCount = 0;
        int availCount = 0;
        m_prefs.locks.GetAvailableAndAllCarsCount(out availCount, out allCount);
        carCount.value = availCount + "/" + allCount;

        m_prefs.locks.GetAvailableAndAllTracksCount(out availCount, out allCount);
        trackCount.value = availCount+"/"+allCount;
        goldCups.value = m_prefs.stats.cups1;
        silverCups.value = m_prefs.stats.cups2;
        bronzeCups.value = m_prefs.stats.cups3;
        driftRacesCount.value = m_prefs.stats.driftRacesPlayed;
        timeattackRacesCount.value = m_prefs.stats.timeAttackRacesPlayed;
        maxPointsPerRace.value = Mathf.RoundToInt(m_prefs.stats.maxPointsPerRace);
        maxPointsPerDrift.value = Mathf.RoundToInt(m_prefs.stats.maxPointsPerDrift);
        averagePoints.value = Mathf.RoundToInt(m_prefs.stats.averagePointsPerRace);
        timeRacesCount.value = m_prefs.stats.timeAttackRacesPlayed;
        mpRacesCount.value = m_prefs.stats.MPRacesPlayed;
        cupsCount.value = "🥇"+m_prefs.stats.cups1+"  🥈"+m_prefs.stats.cups2+"  🥉"+m_prefs.stats.cups3;
        string kmhKey = LocalizationKeys.garage_setup_km_h.Localized();
        string splittedKmH = kmhKey.Substring(0, kmhKey.LastIndexOf('/'));
        traveledKm.value = StatsManager.GetStatAsString(StatsManager.EStats.Travel, "{0:F2}") + " " + splittedKmH;
        traveledInDriftKm.value = StatsManager.GetStatAsString(StatsManager.EStats.DriftDistance, "{0:F2}") + " " + splittedKmH;
        driftScoreAggregate.value = StatsManager.GetStatAsString(StatsManager.EStats.DriftScore, "{0:F0}");
        mpWins.value = StatsManager.GetStatAsString(StatsManager.EStats.MpWins, "{0}");
        mpFriendWins.value = StatsManager.GetStatAsString(StatsManager.EStats.MpFriendWins, "{0}");

        GameManager.onMainPlayerAvatarChanged += OnAvatarChange;        
        m_prefs.playerProfile.onPlayerExpChanged += OnPlayerExpChange;
        OnPlayerExpChange();

        if(m_carStatsController != null)
        {
            List<PlayerCar> allCars = m_model.QueryAll<PlayerCar>();
            m_carStatsController.Clear();

            List<CarUsageStatListItem> items = new List<CarUsageStatListItem>();
            foreach (PlayerCar car in allCars)
            {
                if (car.enabled && !car.forcedDisable && !car.name.Equals("void", StringComparison.OrdinalIgnoreCase))
                {
                    float kilometers = 0.0f;
                    m_prefs.stats.carMileage.TryGetValue(car.id, out kilometers);

                    Texture2D tex = UIUtils.LoadUITexture("UI/Catalog/" + car.icon);
                    if(tex == null)
                    {
                        Debug.LogError("not found: UI/Catalog/" + car.icon);
                    }

                    Sprite sprite = tex != null ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : Sprite.Create(null, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));


                    CarUsageStatListItem item = new CarUsageStatListItem
                    {
                        sprite = sprite,
                        name = car.name,
                        percent = 0.0f,
                        kilometers = kilometers * 1.60934f
                    };

                    items.Add(item);
                }
            }
            float maxKilometers = items.Max(x => x.kilometers);
            foreach (CarUsageStatListItem item in items)
            {
                item.percent = maxKilometers > 0.0f ? item.kilometers / maxKilometers : 0.0f;
                m_carStatsController.AddItem(item, false);
                item.hours = SecondsToReadableString(Mathf.RoundToInt(item.kilometers / 120.0f * 3600.0f));
            }
            m_carStatsController.Sort((x, y) => x.kilometers > y.kilometers ? -1 : 1);
            m_carStatsController.RecalcList();
        }        

        subsVisible.value = false;
#if ENABLE_STEAMWORKS_NET
        SteamOverlay steamOverlay = GameOverlay.Overlay.instance as SteamOverlay;
        if (steamOverlay != null)
        {
            subsActive.value = steamOverlay.steamSubscribtionManager.hasSubscription;
            subsVisible.value = true;
            if (steamOverlay.steamSubscribtionManager.hasSubscription)
            {
                string prettyPrintDate;
                float percentPassed;
                UISubscriptionCard.CalcStatus(steamOverlay.steamSubscribtionManager.state, out prettyPrintDate, out percentPassed);
                subsStatus.value = LocalizationKeys.subscription_active.Localized() + ": " + prettyPrintDate;
            }
            else
            {
                subsStatus.value = LocalizationKeys.subscription_notactive.Localized();
            }
        }
#endif
    }

    protected override void OnDeactivate()
    {
        if(m_carStatsController != null)
        {
            foreach(CarUsageStatListItem item in m_carStatsController.items)
            {
                item.sprite = null;
            }
        }

        Resources.UnloadUnusedAssets();
        owner.Hide<UIBackgroundContext>();

        GameManager.onMainPlayerAvatarChanged -= OnAvatarChange;
        m_prefs.playerProfile.onPlayerExpChanged -= OnPlayerExpChange;
        base.OnDeactivate();
    }

    protected void Update()
    {
        timeInGame.value = SecondsToReadableString(m_prefs.stats.timeInGame);
    }

    protected static string SecondsToReadableString(long seconds)
    {
        TimeSpan interval = TimeSpan.FromSeconds(seconds);

        if( interval.Days <= 0 )
        {
            return UIUtils.TimeToHMSString(seconds);
        }
        return string.Format("{0:0} {1} ", interval.Days, UIUtils.GetDayString(interval.Days));
    }

    public static void Show(ContextOwner owner)
    {
        if (owner == null)
        {
            UIUtils.LogNullReference("UIPlayerProfileContext.Show", "owner");
            return;
        }

        if (owner.topContext.GetType() == typeof(UIPlayerProfileContext))
        {
            owner.topContext.Hide();
        }
        else
        {
            owner.HideStackAndPush<UIPlayerProfileContext>();
        }
    }

    public void OnClickResetStats()
    {
        UIMessageBox.ShowQuestion(
            LocalizationKeys.player_profile_reset_stats_message.Localized(),
            () => { },
            LocalizationKeys.Cancel.Localized(),
            () => {
                        GhostData.DeleteAllGhostData();
                        StatsManager.ClearStats();
                        GameConsole.TakeAll();
                        Hide();
                        GameManager.GameRestart();
                  },
            LocalizationKeys.Yes.Localized());
    }

    void OnAvatarChange(Texture2D newAvatar)
    {
        avatar.value = newAvatar;
    }

    void OnPlayerExpChange()
    {
        playerLevel.value = "lvl "+m_prefs.playerProfile.level;
        playerExp.value = m_prefs.playerProfile.exp+"/"+m_prefs.playerProfile.nextLevelExp;
        playerExpBar.value = (float)(m_prefs.playerProfile.exp - m_prefs.playerProfile.prevLevelExp) / (float)(m_prefs.playerProfile.nextLevelExp - m_prefs.playerProfile.prevLevelExp);
    }

    public void OnClickShowRating()
    {
        Hide();
    }

    public void SubscrtiptionAction()
    {
        HideBottomPanel();
        HideTopPanel();
        owner.HideStackAndPush<UISubscriptionContext>();
    }

    public void OnClickClose()
    {
        Hide();
    }

    [GameHotkey(GameInput.ActionType.NavDown)]
    public void UpSelection()
    {
        if (m_carStatsController != null)
        {
            if (m_carStatsController.GetCount() == 0)
            {
                m_carStatsController.selectedIndex = -1;
            }
            else
            {
                m_carStatsController.selectedIndex++;
                if (m_carStatsController.selectedIndex >= m_carStatsController.GetCount())
                {
                    m_carStatsController.selectedIndex = m_carStatsController.GetCount() - 1;
                }
            }
        }
    }

    [GameHotkey(GameInput.ActionType.NavUp)]
    public void DownSelection()
    {
        if (m_carStatsController != null)
        {
            if (m_carStatsController.GetCount() == 0)
            {
                m_carStatsController.selectedIndex = -1;
            }
            else
            {
                m_carStatsController.selectedIndex--;
                if (m_carStatsController.selectedIndex < 0)
                {
                    m_carStatsController.selectedIndex = 0;
                }
            }
        }
    }
}
