/*
 * Manages Steam subscriptions for the game. Once the web config reports a CDN root, it fetches the
 * subscription catalog and the player's subscription state through request objects kept in
 * m_requests, and Update drops each one once it reports ready. A purchase starts with a
 * txn/initTxn post to the game API. Steam then raises a microtransaction authorization callback,
 * an authorized order is finalized with txn/finalizeTxn, and the state is then fetched again. Init
 * must run first so that this callback and the config hook are registered.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using SimpleJSON;
using Steamworks;
using UnityEngine;

namespace GameOverlay
{
    using DI;

    public class SteamSubscribtionManager
    {
        public string root { get; private set; }
        /// <summary>
        /// True only when the state request has marked the data Valid, the data carries a non-empty
        /// subscription id, and its date check passes. While the state is still Unknown this
        /// reports false.
        /// </summary>
        public bool hasSubscription
        {
            get
            {
                return state.isValid == DataState.Valid &&
                        !string.IsNullOrEmpty(state.id) &&
                        state.IsValidDate();
            }
        }

        public event Action<bool> onChangeStateSubscriptions;

        public SteamSubscriptionsRequest.Data   db { get; private set; } = new SteamSubscriptionsRequest.Data();
        public SteamSubscriptionState.Data      state { get; private set; } = new SteamSubscriptionState.Data();

        Callback<MicroTxnAuthorizationResponse_t> m_microTxnAuthorizationResponseCallback;

        /// <summary>
        /// Sent with purchase requests; it stays USD until GetCurrency returns a non-empty value.
        /// </summary>
        public string currency { get; private set; } = "USD";

        public enum DataState
        {
            Unknown,
            Unsupported,
            Valid,
            Invalid
        }

        List<ISteamDataRequestState> m_requests = new List<ISteamDataRequestState>();

        public void Init()
        {
            m_microTxnAuthorizationResponseCallback = Callback<MicroTxnAuthorizationResponse_t>.Create(OnMicroTxnAuthorizationResponse);

            WebConfigManager.OnInitCompleteEvent += OnInit_WebConfigManager;
        }

        /// <summary>
        /// Raises the change event with the current hasSubscription value, then asks the game prefs
        /// to re-check feature unlocks that may depend on it.
        /// </summary>
        public void InvokeChangeStateSubscriptions()
        {
            onChangeStateSubscriptions.SafeCall(hasSubscription);

            var prefs = DependencyInjector.Resolve<GamePrefs>();

            prefs.globals.TryUnlockGameFeaturesRequiredLevels();
        }

        /// <summary>
        /// Unsubscribes only when the CDN root is non-empty, so if the first completion gave no
        /// root, a later one retries the catalog and state requests.
        /// </summary>
        private void OnInit_WebConfigManager()
        {
            root = WebConfigManager.CdnRootUrl;

            if (!string.IsNullOrEmpty(root))
            {
                m_requests.Add(new SteamSubscriptionsRequest(this));
                m_requests.Add(new SteamSubscriptionState(this));

                WebConfigManager.OnInitCompleteEvent -= OnInit_WebConfigManager;
            }
        }

        /// <summary>
        /// Queues a new state request; it is used after finalizing or cancelling a transaction.
        /// </summary>
        private void RefreshState()
        {
            m_requests.Add(new SteamSubscriptionState(this));
        }

        public void GetCurrency()
        {
            Dictionary<string, string> postBody = new Dictionary<string, string>();

            postBody.Add("token", GameSync.token);

            GameSync.apiClient.CallPost<string>("txn/getTxnCurrency", (currency, hr) =>
            {
                if(!string.IsNullOrEmpty(currency))
                {
                    this.currency = currency;
                }
            }, null, postBody);
        }

        private void OnMicroTxnAuthorizationResponse(MicroTxnAuthorizationResponse_t callback)
        {
            // A zero flag means the order was not authorized, and then nothing is sent.
            if (callback.m_bAuthorized != 0)
            {
                Dictionary<string, string> postBody = new Dictionary<string, string>();

                postBody.Clear();

                // Each call carries a fresh GUID as its request id.
                postBody.Add("cx_requestId", Guid.NewGuid().ToString());
                postBody.Add("token", GameSync.token);
                postBody.Add("orderId", callback.m_ulOrderID.ToString());

                GameSync.apiClient.CallPost<string>("txn/finalizeTxn", (data, hr) =>
                {
                    GameLog.Print(AlertLevel.Notify, "System", $"finalizeTxn data:{data} hr:{hr.type}");

                    RefreshState();
                }, null, postBody);
            }
        }

        public class SdrRestInitTxnResult
        {
            public Int64 orderId;
        }

        public void Update()
        {
            // Iterates backwards so that RemoveAt does not shift entries that have not been
            // visited yet.
            for (var i = m_requests.Count - 1; i >= 0; i--)
            {
                if (m_requests[i].isReady)
                {
                    m_requests.RemoveAt(i);
                }
            }
        }

        public void BuySubcription(SteamSubscriptionsRequest.SubscriptionNode node)
        {
            if (!GameSync.isAuthorized)
                return;

            string language = SteamUtils.GetSteamUILanguage();
            string requestLocalisation;

            // Steam UI languages missing from the table fall back to English.
            if (!SteamOverlay.steamLangToIso6391.TryGetValue(language, out requestLocalisation))
            {
                requestLocalisation = "en";
            }

            Dictionary<string, string> body = new Dictionary<string, string>();
            body.Clear();
            body.Add("cx_requestId", Guid.NewGuid().ToString());
            body.Add("token", GameSync.token);
            body.Add("language", requestLocalisation);
            body.Add("currency", currency);
            body.Add("subscriptionId", node.id.ToString());

            // Only logs the reply; the purchase continues through OnMicroTxnAuthorizationResponse.
            GameSync.apiClient.CallPost<SdrRestInitTxnResult>("txn/initTxn", (data, hr) =>
            {
                GameLog.Print(AlertLevel.Warning, "System", $"initTxn data:{data} hr:{hr.type}");
            }, null, body);
        }

        public void Unsubscribe()
        {
            Dictionary<string, string> body = new Dictionary<string, string>();

            body.Add("token", GameSync.token);

            GameSync.apiClient.CallPost<string>("txn/cancelTxnAgreement", (data, hr) =>
            {
                GameLog.Print(AlertLevel.Notify, "System", $"cancelTxnAgreement data:{data} hr:{hr.type}");

                // Queues a state refetch after the cancellation.
                RefreshState();
            }, null, body);
        }

        public void Extend()
        {
            Application.OpenURL("https://store.steampowered.com/account/subscriptions/");
        }
    }
}
