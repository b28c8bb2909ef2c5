/*
 * The model for one track tile. The constructor decides the lock source. DLC tracks are locked by
 * their DLC, or by the subscription when that is the DLC code. Other tracks are locked by player
 * level unless the free-content DLC is installed. UpdatePreview then sets the info text, the
 * unlocked state and the purchase prices, checking level, DLC, subscription and finally the
 * purchase lock in prefs. OnDoubleClick follows the same order to choose a message, a subscription
 * or DLC dialog, a purchase dialog, or loading the race. The icon texture and sprite are loaded
 * and released only through explicit calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DB;

public class TrackSubItem
{ 
    public TrackSubItemController trackSubItemController { get; set; }
    public UISelectorTrackContext context { get; private set; }
    public TrackSelectorListItem parentItem { get; set; } = null;
    public DB.Meta.Track track { get; private set; } = null;
    public Texture2D texSprite { get; private set; } = null;
    public Sprite sprite { get; private set; } = null;
    public string name { get; private set; }
    public string dlcName { get; private set; } = null;
    public string text { get; private set; }
    public string goldLimit { get; private set; }
    public string silverLimit { get; private set; }
    public string bronzeLimit { get; private set; }
    public string bestResult { get; private set; }
    public bool isLockedByLevel { get; private set; }
    public bool locked { get; set; }
    public bool isLockedByDLC { get; set; }
    public bool isUnlocked { get; private set; }
    public bool isLockedBySubscription { get; private set; }
    public int coinsValue { get; private set; }
    public int discountedPrice { get; private set; }
    public string discountedPriceText { get; private set; }
    public bool isReverse { get; private set; }
    public int cupIndex { get; private set; }
    /// <summary>
    /// Non-DLC tracks get an empty dlcName, so this is false for them.
    /// </summary>
    public bool isDLC => !string.IsNullOrEmpty(this.dlcName);
    public bool isCompleteEvent { get; private set; }


    public TrackSubItem(UISelectorTrackContext context, DB.Meta.Track track, int playerLevel)
    {
        this.context = context;
        this.track = track;
        this.isCompleteEvent = IsCompleteEvent();
        this.name = LocalizationService.Localize(track.name).ToUpper();
        this.dlcName = track.dlcCode != GameOverlay.DLCCode.NONE ? GameOverlay.Overlay.instance.GetDLCShortName(track.dlcCode) : string.Empty;

        if (isDLC)
        {
            // DLC tracks are never locked by level. Their purchase lock is reset here and
            // recomputed in UpdatePreview only when no DLC or subscription lock applies.
            this.isLockedByLevel = false;
            this.locked = false;

            if (track.dlcCode == GameOverlay.DLCCode.Subscription)
            {
                this.isLockedBySubscription = !GameOverlay.Overlay.instance.IsDLCInstalled(GameOverlay.DLCCode.Subscription);
                this.isLockedByDLC = false;
            }
            else
            {
                this.isLockedBySubscription = false;
                this.isLockedByDLC = !GameOverlay.Overlay.instance.IsDLCInstalled(track.dlcCode);
            }            
        }
        else
        {
            // For non-DLC tracks the DLC and subscription locks stay false. For example, at level
            // 5 with requiredLevel 10 and no free-content DLC, the track is locked by level.
            this.isLockedByLevel = !GameOverlay.Overlay.instance.IsDLCInstalled(GameOverlay.DLCCode.FreeContent) && (playerLevel < track.requiredLevel);
        }

        UpdatePreview();
    }

    private bool IsCompleteEvent()
    {
        // True only in the Halloween event mode, when this track id is a key in
        // halloweenLocksTracks.
        return context.raceMode == RaceMode.HalloweenEvent && context.prefs.eventsData.halloweenLocksTracks.ContainsKey(track.id);
    }

    public void UpdatePreview()
    {
        // Exact string comparison against the configuration name.
        this.isReverse = track.configuration == "Reversed";
        this.isCompleteEvent = IsCompleteEvent();
        // The track starts as unlocked, and each lock branch below clears that.
        this.isUnlocked = true;

        if (isLockedByLevel)
        {
            text = LocalizationKeys.locked_track_info.LocalizedFormat(track.requiredLevel.ToString());
            this.isUnlocked = false;            
            return;
        }

        if (isLockedByDLC)
        {
            this.isUnlocked = false;
            return;
        }

        if (this.isLockedBySubscription)
        {
            this.isUnlocked = false;
            return;
        }

        // The purchase lock is read only when no level, DLC or subscription lock applies.
        locked = context.prefs.locks.GetTrackLockState(track.id);

        if (locked)
        {
            this.isUnlocked = false;
            int cost = track.cost;
            int discoPercent = 1;
            // cost and discoPercent are passed by ref, so both may be replaced. A negative
            // discoPercent afterwards means there is no discounted price.
            ScriptableSingleton<SubscriptionDiscounts>.instance.GetCostAndDiscountTrack(ref cost, ref discoPercent);
            text = LocalizationKeys.buy_track_info.LocalizedFormat(UIUtils.MoneyToString(cost));
            // coinsValue holds the adjusted cost, not track.cost.
            this.coinsValue = cost;
            if (discoPercent < 0)
            {
                this.discountedPrice = -1;
                this.discountedPriceText = string.Empty;
            }
            else
            {
                // A non-negative discoPercent is treated as a money amount: it is formatted with
                // MoneyToString and stored as discountedPrice.
                this.discountedPrice = discoPercent;
                this.discountedPriceText = LocalizationKeys.buy_track_info_with_discount.LocalizedFormat(UIUtils.MoneyToString(discoPercent));
            }
        }
    }

    public void SetCupsInfo(string cup1Data, string cup2Data, string cup3Data)
    {
        goldLimit = cup1Data;
        silverLimit = cup2Data;
        bronzeLimit = cup3Data;
    }

    public void SetBestResult(string result)
    {
        bestResult = result;
    }

    public void SetCupIndex(int index)
    {
        cupIndex = index;
    }

    public void LoadResources()
    {
        if (track == null)
            return;

        // Reloading first releases the current sprite and texture.
        if (texSprite != null || sprite != null)
            UnloadResources();

        // The icon path is built from the track's icon field.
        texSprite = UIUtils.LoadUITexture($"NewUI/Sprites/Icons/Tracks/{track.icon}");
        sprite = UIUtils.CreateSprite(texSprite);
    }

    public void UnloadResources()
    {
        sprite = null;
        UIUtils.UnloadTex(texSprite);
    }

    public void OnClick()
    {
        context.SetTrackInfo(this);
    }

    public void OnDoubleClick()
    {
        // The last track id is recorded before any lock check, so it is saved even for locked
        // tracks.
        context.prefs.globals.lastTrackId = track.id;

        if (isLockedByLevel)
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.locked_level_message_track.LocalizedFormat(track.requiredLevel), 10, null, false);
        }
        else if (isLockedBySubscription)
        {
            UIMessageBox.ShowSubscriptionDialog(context.owner);
        }
        else if( isLockedByDLC )
        {
            // The DLC dialog has three buttons: Cancel, with no action; buy DLC, which opens the
            // store page for this DLC; and subscribe, which pushes the subscription screen. Each
            // action is followed by its button label.
            UIMessageBox.ShowComplexDialog(LocalizationKeys.no_dlc_track.Localized(), null, LocalizationKeys.Cancel.Localized(), ()=> {
                GameOverlay.Overlay.instance.ShowBuyDLCPage(track.dlcCode);
            }, LocalizationKeys.buy_dlc.Localized(), ()=> {
                context.owner.HideStackAndPush<UISubscriptionContext>();
            }, LocalizationKeys.subs_subscribe.Localized());
        }
        else if( locked )
        {
            // The coin check uses the base track.cost, and so does the transaction below.
            if (context.prefs.money.coins < track.cost)
            {
                UIMessageBox.ShowHint(LocalizationKeys.not_enough_money.Localized(), "", null, context.owner);
                return;
            }

            List<DialogButtonData> buttonRaw = new List<DialogButtonData>();
            buttonRaw.Add(new DialogButtonData()
            {
                action = () =>
                {
                    locked = false;
                    ECurrencyType currency = ECurrencyType.Coins;
                    // On success the unlock is logged to analytics outside the editor, and this
                    // tile's controller is refreshed.
                    if (DI.DependencyInjector.Resolve<TransactionManager>().TryToPerformUnlockTransaction(TransactionManager.UnlockType.Track, track.id, track.cost, currency))
                    {
                        if (!Application.isEditor)
                            GameAnalyticsService.LogUnlockTrack(track.name);
                        if (trackSubItemController != null)
                            trackSubItemController.UpdateItem();
                    }
                    context.SetSelectedItemId(track.id);

                    ActivityFeedService.ProcessStory(ActivityFeedService.StoryType.BuyTrack, LocalizationService.Localize(track.name));
                },
                text = LocalizationKeys.ShopBuy.Localized()
            });
            // Cancel does nothing.
            buttonRaw.Add(new DialogButtonData() { action = () => { }, text = LocalizationKeys.Cancel.Localized() });

            // An empty discountedPriceText means UpdatePreview found no discount. Cancel's no-op
            // action is also passed separately as the dialog's second argument.
            if (discountedPriceText == string.Empty)
            {
                UIMessageBox.ShowDialog(LocalizationKeys.message_buy_track.LocalizedFormat(LocalizationService.Localize(track.name), track.cost), buttonRaw.Last()?.action, buttonRaw.ToArray());
            }
            else
            {
                // The subscription button goes in at index 1, so Cancel stays last and is the one
                // passed to the dialog.
                buttonRaw.Insert(1, new DialogButtonData()
                {
                    action = () =>
                    {
                        context?.owner?.HideStackAndPush<UISubscriptionContext>();
                    },
                    text = LocalizationKeys.subscription_title.Localized()
                });
                UIMessageBox.ShowDialog(LocalizationKeys.buy_element_with_subscription_price.LocalizedFormat(LocalizationService.Localize(track.name), track.cost, discountedPrice), buttonRaw.Last()?.action, buttonRaw.ToArray());
            }         
        }
        else  // all good
        {
            // No lock applies, so the race on this track is loaded.
            context.DoLoadRace(track.id);
        }
    }
}
