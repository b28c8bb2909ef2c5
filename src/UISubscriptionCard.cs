/*
 * Displays one subscription offer as a bindable card. Fill stores the offer node and formats its
 * first payment in the requested currency. SetActive marks the card as holding the current
 * subscription and fills in the next debit date, the days remaining and a progress fraction.
 * Clicks are forwarded through onClickEvent.
 */
using System;
using UnityEngine;
using Binding;
using Binding.Base;
using GameOverlay;

public class UISubscriptionCard : BehaviourBindingTarget {

    BoolProperty m_selected = new BoolProperty(false);
    BoolProperty m_active = new BoolProperty(false);
    BoolProperty m_haveActiveOther = new BoolProperty(false);

    StringProperty m_price = new StringProperty();
    StringProperty m_period = new StringProperty();
    StringProperty m_economy = new StringProperty();
    FloatProperty m_progress = new FloatProperty();
    StringProperty m_timeOut = new StringProperty();
    StringProperty m_nextDebitedData = new StringProperty();

    SteamSubscriptionsRequest.SubscriptionNode m_node;
    SteamSubscriptionState.Data m_state;

    public SteamSubscriptionsRequest.SubscriptionNode node => m_node;

    public bool seleced { get => m_selected.value; set => m_selected.value= value; }

    public bool haveActiveOther { get => m_haveActiveOther.value; set => m_haveActiveOther.value = value; }

    public event Action<UISubscriptionCard> onClickEvent;

    public bool active => m_active.value;

    public void Fill(SteamSubscriptionsRequest.SubscriptionNode node, string currency)
    {
        m_node = node;

        if (node == null)
        {            
            return;
        }

        // Prices are stored in cents per currency code, and unknown codes fall back to USD. For
        // example, 499 cents shows as "4.99 USD".
        var priceCents = (float)0;
        if (node.firstPaymentCents.ContainsKey(currency))
        {
            priceCents = node.firstPaymentCents[currency] / 100.0f;

        } else
        {
            priceCents = node.firstPaymentCents["USD"] / 100.0f;
            currency = "USD";
        }

        m_price.value = string.Format("{0} {1}", priceCents, currency);
    }

    public void SetActive(SteamSubscriptionState.Data state)
    {
        m_state = state;

        // The card counts as active whenever a state is passed, even if no node was filled.
        m_active.value = m_state != null;
        if(m_state == null || node==null)
            return;

        // The next debit date appears only for an Active status with an end date. Dates arrive in
        // yyyyMMdd form.
        if (!string.IsNullOrEmpty(m_state.endDate) && m_state.status== "Active")
            m_nextDebitedData.value = DateTime.ParseExact(m_state.endDate, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture).ToShortDateString();
        else
            m_nextDebitedData.value = string.Empty;

        string daysOut = "";
        float progress = 0f;
        CalcStatus(m_state, out daysOut, out progress);
        m_timeOut.value = daysOut;
        m_progress.value = progress;
    }

    public static bool CalcStatus(SteamSubscriptionState.Data state, out string daysOut, out float progress)
    {
        var startDate = DateTime.ParseExact(state.startDate, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
        var finalDate = DateTime.ParseExact(state.endDate, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
        var middleDate = DateTime.Now;

        var iofinal = finalDate - middleDate;
        // Progress is the fraction of the period still remaining. With 30 days in total and 6 left
        // it is 0.2, and it goes negative after the end date.
        progress = (float)(iofinal.TotalMilliseconds / (finalDate - startDate).TotalMilliseconds);

        // Remaining days are truncated and then incremented, so 2.5 days shows 3. Only the last
        // digit selects the day word, so 21 uses GetDayString(1).
        int days = (int)iofinal.TotalDays + 1;
        int day = days % 10;
        var daylab = UIUtils.GetDayString(day);

        day = days;
        daysOut = string.Format("{0} {1}", day, daylab);
        return true;
    }

    public void OnClick()
    {
        onClickEvent.SafeCall(this);
    }
}
