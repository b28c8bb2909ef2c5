/*
 * Fetches the subscription catalog JSON from the manager's CDN root and parses it in place into
 * the manager's shared db object, so anyone reading host.db sees the result without any hand-off.
 * The HTTP request is sent from the constructor. isReady tells SteamSubscribtionManager.Update
 * when to drop this request from its list.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Utils;

namespace GameOverlay
{
    public class SteamSubscriptionsRequest : ISteamDataRequestState
    {
        public string url
        {
            get
            {
                return "/Subscriptions.json";
            }
        }

        public SteamSubscribtionManager host { get; private set; }
        public bool isReady { get; private set; }

        public SteamSubscriptionsRequest(SteamSubscribtionManager host)
        {
            this.host = host;

            var requestResult = host.db; //db

            using (var request = new BestHTTP.HTTPRequest(new Uri(host.root + url), (req, resp) =>
            {
                // Set before parsing, so a failed or missing response leaves the data Invalid.
                requestResult.isValid = SteamSubscribtionManager.DataState.Invalid;

                if (resp != null && resp.IsSuccess)
                {
                    try
                    {
                        JSON.Parse<Data>(resp.DataAsText, requestResult);

                        isReady = true;

                        requestResult.isValid = SteamSubscribtionManager.DataState.Valid;
                    }
                    catch (Exception e)
                    {
                        GameLog.Print(AlertLevel.Error, "System", e.ToString());
                        // A parse error still counts as ready, with the data left Invalid.
                        isReady = true;
                        requestResult.isValid = SteamSubscribtionManager.DataState.Invalid;
                    }
                }
            }))
            {
                request.Timeout = new TimeSpan(0, 0, 5);     //5s
                request.ConnectTimeout = new TimeSpan(0, 0, 15);
                request.Send();
            }
        }

        public class Data : SteamSubscribtionData
        {
            public SubscriptionNode[] data;
        }

        /// <summary>
        /// One purchasable subscription. The payment dictionaries hold integer cent amounts keyed
        /// by string, and a purchase sends the node's id as subscriptionId.
        /// </summary>
        public class SubscriptionNode
        {
            public int                          id;
            public bool                         disabled;
            public string                       duration;
            public Dictionary<string, string>   descriptions;
            public Dictionary<string, int>      firstPaymentCents;
            public Dictionary<string, int>      periodicPaymentCents;
            public string                       periodicPaymentPeriod;
        }
    }
}
