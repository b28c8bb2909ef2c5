/*
 * Configures the in-game pause menu from the race state under the current state. That state
 * decides which buttons show, whether voting applies, and the title, which for synced freeride
 * rooms shows the room name or its password. Button handlers pop the menu state, restart, finish
 * or leave the race, or open settings and photo mode.
 */
using Binding;
using Binding.Base;
using DI;
using UnityEngine;

public class UIInGameMenuContext : BaseBindingBehaviourTarget
{
    public readonly BoolProperty isFinishRace = new BoolProperty();
    public readonly BoolProperty isRestartVisible = new BoolProperty();
    public readonly BoolProperty isVoteRace = new BoolProperty();

    public readonly StringProperty roomPass = new StringProperty();

    private BaseRaceState m_raceState;

    protected override void OnActivate()
    {
        base.OnActivate();

        var background = owner.Get<UIBackgroundContext>();
        if (background)
        {
            background.Hide();
        }

        // The race state is a component on the parent of the current menu state.
        m_raceState = States.current.parent.GetComponent<BaseRaceState>();

        // Finish appears for freeride and network races; restart is hidden for network, dyno and
        // synced freeride.
        isFinishRace.value = m_raceState is FreerideRaceModeState || m_raceState is NetworkRaceState;
        isRestartVisible.value  = !(m_raceState is NetworkRaceState) && !(m_raceState is DynoRaceModeState) && !(m_raceState is SyncNetFreerideRaceModeState);
        if (States.mainCurrent is SyncNetFreerideRaceModeState)
        {
            var net = SyncMultiplayer.NetworkController.InstanceGame;
            if (net.lastRoomOptions != null)
            {
                this.isVoteRace.value = (net.lastRoomOptions.RoomSettings & NetworkRoomListItem.RoomSettingFlags.VOTE_ALLOWED) > 0;
            }
            else 
            {
                this.isVoteRace.value = false;
            }

            if (net.CurrentRoom != null)
            {
                var name = net.CurrentRoom.Name;
                // Room names starting with '@' are shown as a password entry built from the text
                // after the '@'. The entry is masked as **** when the ChampionshipMode console
                // flag is set, and prefixed with the championship title when the room has that
                // setting. No title is shown without a current room.
                if (!string.IsNullOrEmpty(name) && name[0] == '@')
                {
                    var prefix = "";
                    if (net.lastRoomOptions != null && (net.lastRoomOptions.RoomSettings & NetworkRoomListItem.RoomSettingFlags.CHAMPIONSHIP_MODE) > 0)
                    {
                        prefix = LocalizationKeys.championshipmode_menu_title.Localized() + " ";
                    }
                    this.ShowTopPanel(ETopPanelState.Title, prefix + (GameConsole.Bool["ChampionshipMode"] ? "****" : LocalizationKeys.menu_inroom_pass.LocalizedFormat(name.Substring(1))));
                }
                else
                {
                    this.ShowTopPanel(ETopPanelState.Title, LocalizationKeys.network_game_room_name.LocalizedFormat(SyncMultiplayer.NetworkController.GetCurrentRoomName()));
                }
            }
        }
        else
        {
            this.isVoteRace.value = false;
            ShowTopPanel(ETopPanelState.Title, LocalizationKeys.menu_pause_title.Localized());
        }


        // B resumes, A submits the selected item, and X opens settings.
        ShowBottomPanel(
            new ActionHintData
            {
                hint = LocalizationKeys.nav_hint_continue.Localized(), 
                type = GameInput.ActionType.NavCancelBtnB,
                action = PopInGameMenuState 
            },
            new ActionHintData
            {
                hint = LocalizationKeys.nav_hint_select.Localized(),
                type = GameInput.ActionType.NavSelectBtnA,
                action = Selection
            },
            new ActionHintData
            {
                hint = LocalizationKeys.screen_title_settings.Localized(),
                type = GameInput.ActionType.NavAdditional0BtnX,
                action = GoToSettings
            }
        );
    }

    private void GoToSettings()
    {
        UISettingsContext.Show(owner);
    }


    private void Selection()
    {
        SubmitCurrentSelected();
    }

    public void NavCancelBtnB()
    {
        PopInGameMenuState();
    }

    public void OnResumeClick()
    {
        PopInGameMenuState();
    }

    /// <summary>
    /// Pops only when the menu state is on top, so a repeated call cannot pop some other state.
    /// </summary>
    private void PopInGameMenuState()
    {
        if(States.current is InGameMenuState)
        {
            States.Pop();
        }
    }

    public void OnPhotoSession()
    {
        OnPhotoSessionClick();
    }

    public void OnRestartClick()
    { 
        // The pattern test also checks that the Unity object is alive. Only this path logs the
        // retry for analytics; otherwise the race state found on activation restarts.
        if(States.mainCurrent is BaseRaceModeState currentMode && currentMode)
        {
            PopInGameMenuState();
            currentMode.RestartRace();
            GameAnalyticsService.LogRetryRace(currentMode.raceMode);
            return;
        }
        
        PopInGameMenuState();
        m_raceState.RestartRace();
    }

    public void OnPhotoSessionClick()
    {
        // Both panels are hidden before photo mode takes over the stack.
        HideBottomPanel();
        HideTopPanel();
        owner.HideStackAndPush<UIPhotoModeContext>();
    }

    public void OnVoteClick()
    {
        PopInGameMenuState();
    }

    /// <summary>
    /// A dyno run returns to its menu, races that can finish are force-finished after the menu
    /// closes, and anything else goes to the garage.
    /// </summary>
    public void OnEndRaceClick()
    {
        if(m_raceState is DynoRaceModeState)
        {
            States.Change<DynoMenuState>();
            return;
        }

        if(isFinishRace.value)
        {
            PopInGameMenuState();
            m_raceState.ForceFinishRace();
        }
        else
        {
            States.Change<GarageGUIState>();
        }
    }
}
