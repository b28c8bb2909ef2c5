using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using SyncMultiplayer;
using UnityEngine;

namespace PelvaLix.Gameplay.RatingSystem
{
    // The rating queue of the master server: while searching, matchmaking/findRatingGame is polled every
    // POLL_SECONDS; each answer (queue size, average wait) goes to onUpdate, the one with a found game (room name,
    // node address, both opponents) to onFound and ends the search. Searching also connects the multiplayer lobby,
    // from which the found room is joined (NetworkController.JointByMeta).
    public class Matchmaking
    {
        public const float POLL_SECONDS = 2f;

        public class RestOppoentnInfo
        {
            // "uid|platform"
            public string id = "";
            public string name = "";
            public ulong rating;
        }

        public class RestGameFoundInfo
        {
            public string name = "";
            public string publicIp = "";
            public int clientPort;
            public List<RestOppoentnInfo> opponents = new List<RestOppoentnInfo>();
        }

        public class RestGameSearchResult
        {
            // null while still searching
            public RestGameFoundInfo foundGame;
            public int totalUsersInQueue;
            public long avgSearchTimeMills;

            public string ToJson()
            {
                return JSON.Serialize(this);
            }
        }

        private static Matchmaking s_instance;

        private IEnumerator m_poll;
        private bool m_lobbyEnteredBySearch;

        public static Matchmaking instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new Matchmaking();
                return s_instance;
            }
        }

        public bool isSearching
        {
            get { return m_poll != null; }
        }

        // The game the last search found (the rating race the player is in), null before.
        public RestGameFoundInfo lastFoundGame { get; private set; }

        public void FindRatingGame(Action<RestGameSearchResult> onFound, Action<RestGameSearchResult> onUpdate)
        {
            StopPolling();
            lastFoundGame = null;
            if (!NetworkController.IsActive && NetworkController.InstanceGame != null)
            {
                NetworkController.LobbyEnter();
                m_lobbyEnteredBySearch = true;
            }
            m_poll = TimeController.RunCoroutine(Poll(onFound, onUpdate));
        }

        // Ends the search (the server takes the player out of the queue).
        public void StopSearch()
        {
            StopPolling();
            if (GameSync.isAuthorized)
                GameSync.apiClient.CallPost<string>("matchmaking/stopSearch", null, null, null, Fields());
        }

        // The player gave up: the search ends and the lobby the search connected is left.
        public void LeaveQuene(Action onLeft)
        {
            StopSearch();
            NetworkGame game = NetworkController.InstanceGame;
            if (m_lobbyEnteredBySearch && game != null && game.State != ClientState.Joined)
                NetworkController.LobbyExit();
            m_lobbyEnteredBySearch = false;
            if (onLeft != null)
                onLeft();
        }

        private void StopPolling()
        {
            if (m_poll != null)
                TimeController.RemoveCoroutine(m_poll);
            m_poll = null;
        }

        private IEnumerator Poll(Action<RestGameSearchResult> onFound, Action<RestGameSearchResult> onUpdate)
        {
            while (true)
            {
                bool answered = false;
                RestGameSearchResult answer = null;
                GameSync.apiClient.CallPost<RestGameSearchResult>("matchmaking/findRatingGame", (result, error) =>
                {
                    if (error.type == Error.EType.None)
                        answer = result;
                    else
                        GameLog.Print(AlertLevel.Warning, "Matchmaking", "findRatingGame: " + error.debugMessage);
                    answered = true;
                }, null, null, Fields());

                while (!answered)
                    yield return null;

                if (answer != null)
                {
                    Answer(onUpdate, answer);
                    if (answer.foundGame != null)
                    {
                        lastFoundGame = answer.foundGame;
                        m_poll = null;
                        m_lobbyEnteredBySearch = false;
                        Answer(onFound, answer);
                        yield break;
                    }
                }

                float next = Time.unscaledTime + POLL_SECONDS;
                while (Time.unscaledTime < next)
                    yield return null;
            }
        }

        private static void Answer(Action<RestGameSearchResult> callback, RestGameSearchResult result)
        {
            if (callback == null)
                return;
            try
            {
                callback(result);
            }
            catch (Exception e)
            {
                GameLog.Print(AlertLevel.Error, "Matchmaking", "search answer handler failed: " + e);
            }
        }

        private static Dictionary<string, string> Fields()
        {
            var prefs = DI.DependencyInjector.Resolve<GamePrefs>();
            NetworkGame game = NetworkController.InstanceGame;
            return new Dictionary<string, string>
            {
                { "token", GameSync.token },
                { "name", prefs != null ? prefs.playerProfile.name : string.Empty },
                { "version", GameVersion.networkVersion },
                { "crossPlayMask", (game != null ? game.GetCurrentCrossPlayMask() : GameOverlay.Overlay.playerId.platformMask).ToString() }
            };
        }
    }
}
