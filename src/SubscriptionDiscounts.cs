using System;
using GameOverlay;
using UnityEngine;

// Prices for subscribers (Resources/SubscriptionDiscounts.json): a percent off per car class (cars, parts, paint)
// and one for tracks. GetCostAndDiscount* turn a price into what to charge and what to offer:
//  - subscriber: cost = the reduced price, discount = -1 (nothing more to offer);
//  - otherwise: cost unchanged, discount = the subscriber price to show next to it, or -1 when there is none
//    ("discount < 0" = no subscription offer, the plain buy dialog).
public class SubscriptionDiscounts : ScriptableSingleton<SubscriptionDiscounts>
{
    // Percent off by car class 1..5 (index class-1).
    public int[] classDiscountPercents = { 10, 10, 15, 15, 20 };
    public int trackDiscountPercent = 20;

    public bool IsActiveDiscount()
    {
        IGameOverlay overlay = Overlay.instance;
        return overlay != null && overlay.IsDLCInstalled(DLCCode.Subscription);
    }

    public void GetCostAndDiscount(int carClass, ref int cost, ref int discount)
    {
        int percent = 0;
        if (classDiscountPercents != null && classDiscountPercents.Length > 0)
            percent = classDiscountPercents[Mathf.Clamp(carClass, 1, classDiscountPercents.Length) - 1];
        Apply(percent, ref cost, ref discount);
    }

    public void GetCostAndDiscountTrack(ref int cost, ref int discount)
    {
        Apply(trackDiscountPercent, ref cost, ref discount);
    }

    private void Apply(int percent, ref int cost, ref int discount)
    {
        discount = -1;
        if (cost <= 0 || percent <= 0)
            return;

        int reduced = (int)Math.Round(cost * (100 - Mathf.Clamp(percent, 0, 100)) / 100.0, MidpointRounding.AwayFromZero);
        if (IsActiveDiscount())
            cost = reduced;
        else
            discount = reduced;
    }
}
