/*
 * Builds the menu for creating a network competition room as a list of switcher rows. There is a
 * mode row, a player-count row and a track-point row, and tandem or XDS modes add extra option
 * rows as choices change. Start sorts the configuration's network nodes into per-mode track-point
 * arrays, then fills the mode list from the current room's allowed-mode flags. Changing the mode
 * refills the track points and player counts, updates the description, icon and colour, and
 * rebuilds the optional rows. Confirming hides the menu and passes the race context a
 * SubroomSettings built from the rows currently shown.
 */
using DI;
using SyncMultiplayer;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HUD
{
    [RaycastBlocker]
    public class UICreateCompetitionContext : Binding.Base.BaseBindingBehaviourTarget
    {
        private Binding.ColorProperty m_colorIcon = new Binding.ColorProperty();
        private Binding.SpriteProperty m_configSprite = new Binding.SpriteProperty();
        private Binding.StringProperty m_description = new Binding.StringProperty();
        /// <summary>
        /// Ordered rows the menu shows. Navigation moves through them, and SpawnRoom reads an
        /// optional switcher only while it is in this list.
        /// </summary>
        private Binding.ListProperty m_settings = new Binding.ListProperty();

        private Binding.Elements.SwitcherListElementData<SubroomMode> m_subroomModeSwitcher;
        private Binding.Elements.SwitcherListElementData<int> m_playersSwitcher;

        /// <summary>
        /// Optional rows live for the whole lifetime of the component; UpdateXDSOptions only
        /// inserts them into m_settings or removes them.
        /// </summary>
        private Binding.Elements.SwitcherListElementData<bool> m_XDSCollideSwitcher;
        private Binding.Elements.SwitcherListElementData<bool> m_XDSRecordSwitcher;
        private Binding.Elements.SwitcherListElementData<SubroomFlags> m_tandemSwitcher;

        private Binding.Elements.SwitcherListElementData<string> m_configSwitcher;

        private UIRaceNetworkModeContext m_raceContext;
        /// <summary>
        /// Track-point names indexed by the byte value of SubroomMode, filled once by
        /// InitiateTrackPoints.
        /// </summary>
        private string[][] m_trackPoints;

        private void Start()
        {
            // Must run before FillModeList, which reads the XDS entry of m_trackPoints to decide
            // whether the XDS modes are offered.
            InitiateTrackPoints();

            m_subroomModeSwitcher = new Binding.Elements.SwitcherListElementData<SubroomMode>(x =>
            {
                return LocalizationKeys.network_room_mode_.AddLocalized(x.ToString().ToLower());
            });

            m_playersSwitcher = new Binding.Elements.SwitcherListElementData<int>(x =>
            {
                return $"{LocalizationKeys.network_race_player.Localized()} {x}";
            });

            m_XDSCollideSwitcher = new Binding.Elements.SwitcherListElementData<bool>(x =>
            {
                return (x ? LocalizationKeys.xds_room_safemode_on : LocalizationKeys.xds_room_safemode_off).Localized();
            });
            m_XDSRecordSwitcher = new Binding.Elements.SwitcherListElementData<bool>(x =>
            {
                return (x ? LocalizationKeys.xds_room_record_on : LocalizationKeys.xds_room_record_off).Localized();
            });

            m_configSwitcher = new Binding.Elements.SwitcherListElementData<string>();
            m_tandemSwitcher = new Binding.Elements.SwitcherListElementData<SubroomFlags>(x =>
            {
                return LocalizationKeys.xds_room_.AddLocalized(x.ToString().ToLower());
            });

            // Collide values run false then true, while record values run true then false, so the
            // two rows list their on and off labels in opposite orders.
            m_XDSCollideSwitcher.Init(new bool[] { false, true });
            m_XDSRecordSwitcher.Init(new bool[] { true, false });
            m_tandemSwitcher.Init(new SubroomFlags[] { SubroomFlags.LeaderRandom, SubroomFlags.LeaderCreator, SubroomFlags.LeaderClient });

            // Only the three base rows are added here; UpdateXDSOptions adds the optional rows
            // later, after these.
            m_settings.Add(m_subroomModeSwitcher);
            m_settings.Add(m_playersSwitcher);
            m_settings.Add(m_configSwitcher);

            // Handlers are attached before the mode list is filled, so a change event raised
            // during filling is not missed.
            m_subroomModeSwitcher.onChanged += OnChangedMode;
            m_playersSwitcher.onChanged += OnChangedPlayersCount;

            FillModeList();

            m_settings.Selection(0, true);
        }
        protected override void OnActivate()
        {
            base.OnActivate();
            // The race context is fetched on first activation and kept; OnDeactivate,
            // OnChangedMode and SpawnRoom all use it.
            if (m_raceContext == null)
                m_raceContext = owner.Get<UIRaceNetworkModeContext>();

            UIRaceHintsContext.ShowHints(owner, new[] { new ActionHintData
                                                {
                                                    hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                                                    type = GameInput.ActionType.NavCancelBtnB,
                                                    action = NavCancelBtnB
                                                },
                                                new ActionHintData
                                                {
                                                    hint = LocalizationKeys.network_game_btn_create.Localized(),
                                                    type = GameInput.ActionType.NavSelectBtnA,
                                                    action = NavSelectBtnA
                                                }});
            // Player control stays blocked while the menu is open and is released again in
            // OnDeactivate.
            m_raceContext.SetBlockPlayerController(true);
        }
        protected override void OnDeactivate()
        {
            owner.Hide<UIRaceHintsContext>();
            m_raceContext.SetBlockPlayerController(false);
            base.OnDeactivate();
        }

        protected override bool OnEscape()
        {
            return true;
        }

        private void FillModeList()
        {
            // The body runs only once: after the mode list has entries, later calls return
            // immediately.
            if (!m_subroomModeSwitcher.isEmpty)
                return;

            var room = NetworkController.InstanceGame.CurrentRoom;
            m_subroomModeSwitcher.Clear();

            SmartfoxRoomOptions options = room != null ? new SmartfoxRoomOptions(room) : null;
            // Without a current room every flag counts as allowed, so all flag-gated modes can be
            // listed.
            var roomSettings = options?.RoomSettings ?? NetworkRoomListItem.RoomSettingFlags.ALL;

            // The clipping flag gates two things. The XDS group needs at least one xds-prefixed
            // track point, and ClippingDuel needs a network node whose lowercased name starts with
            // clipping.
            if((roomSettings & NetworkRoomListItem.RoomSettingFlags.CLIPPING_DUEL_ALLOWED) > 0)
            {
                if (m_trackPoints[(int)SubroomMode.XDS].Length > 0)
                {
                    m_subroomModeSwitcher.Add(SubroomMode.TandemXDS);
                    m_subroomModeSwitcher.Add(SubroomMode.XDS);
                    m_subroomModeSwitcher.Add(SubroomMode.Tandem);
                }

                ConfigurationManager config = GameObject.FindObjectOfType<ConfigurationManager>();
                if (config != null)
                {
                    if (config.GetAllNetworkNodes().Exists(p => p.ToLower().StartsWith("clipping")))
                        m_subroomModeSwitcher.Add(SubroomMode.ClippingDuel);
                }
            }

            // ShowTrack is offered only while the ChampionshipMode console value is set.
            if (GameConsole.Bool["ChampionshipMode"])
                m_subroomModeSwitcher.Add(SubroomMode.ShowTrack);

            if((roomSettings & NetworkRoomListItem.RoomSettingFlags.DRIFT_ALLOWED) > 0)
                m_subroomModeSwitcher.Add(SubroomMode.Challenge);

            if((roomSettings & NetworkRoomListItem.RoomSettingFlags.TIME_ALLOWED) > 0)
                m_subroomModeSwitcher.Add(SubroomMode.TimeAttack);

            m_subroomModeSwitcher.Validate();
        }
        private void FillPointsData(SubroomMode mode)
        {
            // Indexed by the mode's byte value, matching how InitiateTrackPoints sized and filled
            // the array.
            m_configSwitcher.Init(m_trackPoints[(byte)mode]);
        }
        private void RebuildingPlayersSize(SubroomMode mode)
        {
            List<int> players = new List<int>();

            if (mode == SubroomMode.ShowTrack)
            {
                players.Add(1);
            }
            else
            {
                // Modes in notCanself always allow a single player; modes in notMultiply cap the
                // count at two.
                HashSet<SubroomMode> notCanself = new HashSet<SubroomMode> { SubroomMode.XDS, SubroomMode.TandemXDS, SubroomMode.ClippingDuel };
                HashSet<SubroomMode> notMultiply = new HashSet<SubroomMode> { SubroomMode.Tandem, SubroomMode.TandemXDS, SubroomMode.ClippingDuel };
                // With cl_allowselfchallenge off: XDS gives 1,2,3,4; Tandem gives only 2;
                // Challenge gives 2,3,4; ClippingDuel gives 1,2.
                if (GameConsole.Bool["cl_allowselfchallenge"] || notCanself.Contains(mode))
                {
                    players.Add(1);
                    players.Add(2);
                }
                else
                {
                    players.Add(2);
                }
                if(!notMultiply.Contains(mode))
                {
                    players.Add(3);
                    players.Add(4);
                }
            }
            m_playersSwitcher.Init(players);
            // The largest count is preselected. For example, XDS gets index 3, which selects 4
            // players.
            m_playersSwitcher.index = players.Count - 1;
        }

        private void OnChangedMode()
        {
            // Order matters: the player list is rebuilt before UpdateXDSOptions, which reads the
            // new player count.
            FillPointsData(m_subroomModeSwitcher.item);
            RebuildingPlayersSize(m_subroomModeSwitcher.item);
            m_description.value = LocalizationKeys.room_desc_.AddLocalized(m_subroomModeSwitcher.item.ToString().ToLower());
            // The sprite is only set when the race context has an icon atlas.
            if(m_raceContext.subroomModeIcons)
                m_configSprite.value = m_raceContext.subroomModeIcons.GetSprite(m_subroomModeSwitcher.item.ToString());
            m_colorIcon.value = UIRaceNetworkModeContext.subroomColor[m_subroomModeSwitcher.item];
            UpdateXDSOptions(m_subroomModeSwitcher.item);
        }
        private void OnChangedPlayersCount()
        {
            if(m_subroomModeSwitcher.item == SubroomMode.TandemXDS || m_subroomModeSwitcher.item == SubroomMode.Tandem)
                UpdateXDSOptions(SubroomMode.TandemXDS);
        }

        private void UpdateXDSOptions(SubroomMode mode)
        {
            // All three optional rows are removed first so no row from the previous mode survives.
            // Only the rows the mode and player count call for are then added back.
            m_settings.Remove(m_XDSCollideSwitcher);
            m_settings.Remove(m_XDSRecordSwitcher);
            m_settings.Remove(m_tandemSwitcher);
            // For example, TandemXDS with 2 players shows the tandem and collide rows, TandemXDS
            // with 1 player shows only the record row, and Tandem with 2 players shows only the
            // tandem row.
            if (mode == SubroomMode.TandemXDS || mode == SubroomMode.Tandem)
            {
                if(m_playersSwitcher.item > 1)
                    m_settings.Add(m_tandemSwitcher);
            }
            if (mode == SubroomMode.TandemXDS)
            {
                if (m_playersSwitcher.item > 1)
                    m_settings.Add(m_XDSCollideSwitcher);
                else if(m_playersSwitcher.item == 1)
                    m_settings.Add(m_XDSRecordSwitcher);
            }
        }

        public void NavCancelBtnB()
        {
            Hide();
        }
        public void NavSelectBtnA()
        {
            Hide();
            SpawnRoom();
        }
        private void SpawnRoom()
        {
            var roomSettings = new SubroomSettings();
            roomSettings.subroomMode = m_subroomModeSwitcher.item;
            roomSettings.pointName = m_configSwitcher.item;
            roomSettings.playersCount = m_playersSwitcher.item;

            roomSettings.xdsFlags = SubroomFlags.None;
            // Optional flags come only from rows currently shown. XDSCollide is set when the
            // collide switcher holds false, the value labelled safe mode off. XDSRecord is set
            // when the record switcher holds true.
            if (m_settings.IndexOf(m_XDSCollideSwitcher) >= 0 && !m_XDSCollideSwitcher.item)
                roomSettings.xdsFlags |= SubroomFlags.XDSCollide;
            if (m_settings.IndexOf(m_XDSRecordSwitcher) >= 0 && m_XDSRecordSwitcher.item)
                roomSettings.xdsFlags |= SubroomFlags.XDSRecord;
            if (m_settings.IndexOf(m_tandemSwitcher) >= 0)
                roomSettings.xdsFlags |= m_tandemSwitcher.item;

            m_raceContext.SpawnRoom(roomSettings);
        }

        [GameHotkey(GameInput.ActionType.NavDown)]
        public void NavDown() => m_settings.Selection(m_settings.GetSelectedIndex() + 1, true);
        [GameHotkey(GameInput.ActionType.NavUp)]
        public void NavUp() => m_settings.Selection(m_settings.GetSelectedIndex() - 1, true);
        [GameHotkey(GameInput.ActionType.NavRight)]
        public void NavRight() => (m_settings.GetSelected() as Binding.Elements.SwitcherListElementData)?.Next();
        [GameHotkey(GameInput.ActionType.NavLeft)]
        public void NavLeft() => (m_settings.GetSelected() as Binding.Elements.SwitcherListElementData)?.Prev();

        public override bool IsTopOrBottomContext(BaseContext context) => context is UIRaceHintsContext;

        private void InitiateTrackPoints()
        {
            // The array is sized from the largest byte value of SubroomMode, so any mode cast to
            // byte is a valid index.
            SubroomMode[] values = Enum.GetValues(typeof(SubroomMode)) as SubroomMode[];
            int max = 0;
            foreach (var item in values)
                if ((byte)item > max)
                    max = (byte)item;
            // Plus one so the highest value fits; for example, values 0 to 7 give 8 slots.
            max++;

            m_trackPoints = new string[max][];

            List<string> all = new List<string>();
            List<string>[] trackCategories = new List<string>[max];
            for(int i =  0; i < max; i++)
            {
                trackCategories[i] = new List<string>();
            }

            ConfigurationManager config = GameObject.FindObjectOfType<ConfigurationManager>();
            if (config)
            {
                foreach (var name in config.GetAllNetworkNodes())
                {
                    // Every network node is a candidate for ShowTrack, whatever its prefix.
                    trackCategories[(int)SubroomMode.ShowTrack].Add(name);

                    string lname = name.ToLower();
                    // Prefixes are matched on the lowercased name and the first match wins. An xds
                    // node feeds both XDS and TandemXDS, and a clipping node feeds both
                    // ClippingDuel and Tandem.
                    if (lname.StartsWith("drift"))
                    {
                        trackCategories[(int)SubroomMode.Challenge].Add(name);
                    }
                    else if (lname.StartsWith("time"))
                    {
                        trackCategories[(int)SubroomMode.TimeAttack].Add(name);
                    }
                    else if (lname.StartsWith("xds"))
                    {
                        trackCategories[(int)SubroomMode.XDS].Add(name);
                        trackCategories[(int)SubroomMode.TandemXDS].Add(name);
                    }
                    else if (lname.StartsWith("tandem"))
                    {
                        trackCategories[(int)SubroomMode.Tandem].Add(name);
                    }
                    else if (lname.StartsWith("clipping"))
                    {
                        trackCategories[(int)SubroomMode.ClippingDuel].Add(name);
                        trackCategories[(int)SubroomMode.Tandem].Add(name);
                    }
                    else
                    {
                        // Nodes with none of the known prefixes are collected as general points.
                        all.Add(name);
                    }
                }
            }

            // With no unprefixed nodes, all holds a single placeholder entry so fallbacks are
            // never empty. Otherwise the unprefixed nodes are appended to Challenge and
            // TimeAttack.
            if (all.Count == 0)
                all.Add("Error: have no data!");
            else
                for (int i = 0; i < max; i++)
                {
                    if (i == (int)SubroomMode.Challenge || i == (int)SubroomMode.TimeAttack)
                        trackCategories[i].AddRange(all);
                }


            for (int i = 0; i < max; i++)
            {
                // Empty categories fall back to all, except XDS, which stays empty so FillModeList
                // can leave out the XDS modes. For example, nodes Drift_A, XDS_1 and Park give
                // Challenge [Drift_A, Park], TimeAttack [Park], XDS and TandemXDS [XDS_1], with
                // Tandem and ClippingDuel falling back to [Park].
                m_trackPoints[i] = trackCategories[i].Count == 0 && i != (int)SubroomMode.XDS ? all.ToArray() : trackCategories[i].ToArray();
            }
        }
    }
}
