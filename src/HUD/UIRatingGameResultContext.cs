using System;
using System.Collections.Generic;
using Binding;
using Binding.Base;
using GameOverlay;
using SyncMultiplayer;

namespace HUD
{
    // Results of a rating game in a room: the ranked players of each race as the server counted them, then the
    // player's place, rating change and new rating when the game is over (or the reason it was interrupted).
    [GameHotkeyBlocker(true)]
    public class UIRatingGameResultContext : BaseBindingBehaviourTarget
    {
        public class RaceResultItem : BaseListElementData
        {
            public readonly IntProperty place = new IntProperty();
            public readonly StringProperty name = new StringProperty();
            public readonly IntProperty points = new IntProperty();
            public readonly StringProperty time = new StringProperty();
            public readonly BoolProperty self = new BoolProperty();
            public readonly BoolProperty disqualified = new BoolProperty();

            public RaceResultItem(int place, NetGameMatchMakingSystem.RtgRaceResult result)
            {
                this.place.value = place;
                PlayerId id = PlayerId.Parse(result.steamUserId ?? string.Empty);
                NetworkGame game = NetworkController.InstanceGame;
                NetworkPlayer player = game != null ? game.FindPlayer(id) : null;
                name.value = player != null ? player.FilteredNickNameWithPlatformIcon : result.steamUserId;
                points.value = result.driftPoints;
                time.value = UIUtils.TimeToMSMString(result.time / 1000f);
                self.value = id == Overlay.playerId;
                disqualified.value = result.disqulified;
            }
        }

        public readonly StringProperty title = new StringProperty();
        public readonly ListProperty races = new ListProperty();
        public readonly BoolProperty gameFinished = new BoolProperty();
        public readonly IntProperty place = new IntProperty();
        public readonly IntProperty ratingIncrease = new IntProperty();
        public readonly IntProperty overallRating = new IntProperty();
        public readonly StringProperty message = new StringProperty();

        // called once when the screen closes
        public Action onClosed;

        protected override void OnActivate()
        {
            base.OnActivate();
            BringForwardByDepth();
            if (PlayerCarControl.instance)
                PlayerCarControl.instance.SetBlockControl(true);
            ShowBottomPanel(new ActionHintData
            {
                hint = LocalizationKeys.nav_hint_continue.Localized(),
                type = GameInput.ActionType.NavSelectBtnA,
                action = Close
            });
        }

        protected override void OnDeactivate()
        {
            HideBottomPanel();
            if (PlayerCarControl.instance)
                PlayerCarControl.instance.SetBlockControl(false);
            base.OnDeactivate();
        }

        protected override bool OnEscape()
        {
            Close();
            return true;
        }

        // One race: places by disqualification, then points, then time (as the server ranks the game).
        public void ShowRace(List<NetGameMatchMakingSystem.RtgRaceResult> results)
        {
            gameFinished.value = false;
            races.Clear();
            if (results == null)
            {
                title.value = LocalizationKeys.error.Localized();
                message.value = LocalizationKeys.no_server_connection.Localized();
                return;
            }

            title.value = LocalizationKeys.rating_challenge_finished.Localized();
            message.value = string.Empty;
            var sorted = new List<NetGameMatchMakingSystem.RtgRaceResult>(results);
            sorted.Sort((a, b) =>
            {
                if (a.disqulified != b.disqulified)
                    return a.disqulified ? 1 : -1;
                if (a.driftPoints != b.driftPoints)
                    return b.driftPoints.CompareTo(a.driftPoints);
                return a.time.CompareTo(b.time);
            });
            for (int i = 0; i < sorted.Count; i++)
                races.Add(new RaceResultItem(i + 1, sorted[i]));
        }

        public void ShowGame(NetGameMatchMakingSystem.RatingGameResult result)
        {
            gameFinished.value = true;
            title.value = LocalizationKeys.mp_battle_end_result.Localized();
            NetGameMatchMakingSystem.RtgFinishRaceInfo mine = null;
            if (result != null && result.resultsNullable != null)
                result.resultsNullable.TryGetValue(Overlay.playerId.ToString(), out mine);

            if (mine != null)
            {
                place.value = mine.place;
                ratingIncrease.value = mine.ratingIncrease;
                overallRating.value = mine.overallRating;
                message.value = string.Empty;
                return;
            }

            place.value = 0;
            ratingIncrease.value = 0;
            overallRating.value = 0;
            message.value = result != null && result.errorInfoNullable != null && !string.IsNullOrEmpty(result.errorInfoNullable.message)
                ? result.errorInfoNullable.message
                : LocalizationKeys.unknown_error.Localized();
        }

        public void Close()
        {
            Action closed = onClosed;
            onClosed = null;
            Hide();
            if (closed != null)
                closed();
        }
    }
}
