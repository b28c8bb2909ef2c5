/*
 * Loads the player's subscription agreement from the backend by polling. Each read of isReady runs
 * IsDone, which returns true once an outcome is known and otherwise keeps waiting, sending the
 * request at most once. The host's database validity is checked first: Unsupported or Invalid
 * finish at once, and Unknown keeps waiting. Any other state goes on to the authorization check
 * and a single POST to url carrying the session token. The reply is copied into m_data, which is
 * the host's own state object, so the host sees the result in place; subscribers are notified only
 * on success.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace GameOverlay
{
    public class SteamSubscriptionState : ISteamDataRequestState
    {
        public const string ACTIVE = "Active";
        public const string CANCELED = "Canceled";

        /// <summary>
        /// Supplies the database validity, GetCurrency and the subscriber notification; its state
        /// object becomes m_data.
        /// </summary>
        private SteamSubscribtionManager m_host;
        /// <summary>
        /// Same instance as host.state; it is filled in place by CloneFrom and never replaced.
        /// </summary>
        private Data m_data;

        /// <summary>
        /// Stays false while the user is unauthorized, so the request still goes out once
        /// authorization arrives, and only once after that.
        /// </summary>
        private bool m_isRequested = false;
        /// <summary>
        /// Set by the response callback on both success and failure, after which IsDone returns
        /// true at its first check.
        /// </summary>
        private bool m_isResolved = false;


        public string url { get { return "txn/getTxnAgreement"; } }
        public bool isReady { get { return IsDone(); } }

        public SteamSubscriptionState( SteamSubscribtionManager host )
        {
            m_host = host;
            m_data = host.state;
        }

		private bool IsDone()
        {
            if( m_isResolved )
                return true;

            switch( m_host.db.isValid )
            {
                case SteamSubscribtionManager.DataState.Unsupported:
                case SteamSubscribtionManager.DataState.Invalid:
                    m_data.isValid = m_host.db.isValid;
                    return true;
                case SteamSubscribtionManager.DataState.Unknown:
                    return false;
            }

            if( !GameSync.isAuthorized )
                return false;

            if( !m_isRequested )
            {
                m_isRequested = true;

                m_host.GetCurrency();

                var parameters = new Dictionary<string, string>();
                parameters.Clear();
                parameters.Add( "token", GameSync.token );
                GameSync.apiClient.CallPost<SdrRestTxnAgreement>( url, (data, hr) => {
                    if( hr.type == Error.EType.None )
                    {
                        m_data.isValid = SteamSubscribtionManager.DataState.Valid;
                        // A successful reply without an agreement resets the data to defaults:
                        // empty id and status, and subscriptionId -1.
                        if( data.agreement == null )
                            m_data.CloneFrom( new Data() );
                        else
                            m_data.CloneFrom( data.agreement );

                        m_host.InvokeChangeStateSubscriptions();
                    }
                    else
                    {
                        m_data.isValid = SteamSubscribtionManager.DataState.Invalid;
                    }
                    // Set only after m_data is written, so a poll that sees true also sees the
                    // final data; the poll that sent the request returns false regardless.
                    m_isResolved = true;
                }, header: null, parameters: parameters, fields: null );
            }

            return false;
        }

        [Serializable]
        public class SdrRestTxnAgreement
        {
            public Data agreement;
        }

        [Serializable]
        public class Data : SteamSubscribtionData
        {
            public string id = string.Empty;
            public long subscriptionId = -1L;
            public string status = string.Empty;
            public string periodicPaymentPeriod;
            public string startDate;
            public string endDate;
            public long periodicPaymentCents;
            public string currency;
            public string createdDate;
            public string nextPaymentDate;
            public string lastPaymentDate;
            public long lastPaymentCents;
            public long outstanding;
            public long failedAttempts;

            /// <summary>
            /// Cached parse of endDate; null means not yet parsed or unparseable, and CloneFrom
            /// clears it so a new endDate is read.
            /// </summary>
            private DateTime? m_endDatetime = null;

            public void CloneFrom(Data data)
            {
                id = data.id;
                subscriptionId = data.subscriptionId;
                status = data.status;
                periodicPaymentPeriod = data.periodicPaymentPeriod;
                startDate = data.startDate;
                endDate = data.endDate;
                periodicPaymentCents = data.periodicPaymentCents;
                currency = data.currency;
                createdDate = data.createdDate;
                nextPaymentDate = data.nextPaymentDate;
                lastPaymentDate = data.lastPaymentDate;
                lastPaymentCents = data.lastPaymentCents;
                outstanding = data.outstanding;
                failedAttempts = data.failedAttempts;
                m_endDatetime = null;
            }

            /// <summary>
            /// Parses endDate as yyyyMMdd on first need and adds one day, so an end date of day D
            /// counts as valid until midnight after D, compared against local time. An empty or
            /// unparseable endDate leaves the cache null and returns false, and the parse is
            /// retried on the next call.
            /// </summary>
            public bool IsValidDate()
            {
                if( m_endDatetime == null && !string.IsNullOrEmpty(endDate) )
                {
                    DateTime dateTime;
                    if( DateTime.TryParseExact(endDate, "yyyyMMdd", CultureInfo.CurrentCulture, DateTimeStyles.None, out dateTime) )
                        m_endDatetime = dateTime.AddDays(1);
                }

                if( m_endDatetime == null )
                    return false;

                return m_endDatetime.Value > DateTime.Now;
            }
        }
    }
}
