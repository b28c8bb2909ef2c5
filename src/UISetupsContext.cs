/*
 * Runs the setup (car profile) screen for the car stored as globals.lastCarId. Awake collects the
 * child setup items, and each item is matched by position to the profile whose name equals the
 * ProfileName enum value at that index. Activation resets the selection, initializes the items and
 * refreshes them; the refresh selects the car's current profile, previews it on the 3D car, shows
 * its specs and builds the hint panel. Submit either buys a profile, shows a level hint or saves
 * the profile as the car's current one. Deactivation reapplies the saved profile and then the
 * view's default profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Binding;
using Binding.Base;
using DB;
using DB.Meta;
using DI;
using LocalCaching.Manager;
using LocalCaching.Model;
using UnityEngine;

public class UISetupsContext : BaseBindingBehaviourTarget
{
    #region Injections

    [ContextDependency] private GarageCar3dViewContext m_car3dView;
    [Dependency]        private GamePrefs              m_prefs;
    [Dependency]        private BaseModel              m_db;
    [Dependency]        private PlayerCarFactory       m_carFactory;
    #endregion //Injections

    /// <summary>
    /// Gets the car info once per activation and the profile info each time an item is selected.
    /// </summary>
    [SerializeField] private CarSpecsTableContext m_carSpecsTable;

    /// <summary>
    /// Index into m_items; -1 means nothing is selected.
    /// </summary>
    public readonly IntProperty         selectedIndex = new IntProperty();

    /// <summary>
    /// Order matters: the item at index i shows the profile named by ProfileName value i.
    /// </summary>
    private List<UISetupsItem> m_items = new List<UISetupsItem>();

    private int m_carId = -1;

    /// <summary>
    /// Passing true also collects items on inactive children.
    /// </summary>
    void Awake()
    {
        GetComponentsInChildren(true, m_items);
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        if (owner.IsActive<UIBackgroundContext>())
            owner.Hide<UIBackgroundContext>();

        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.setups_window_title.Localized());

        m_car3dView.Set3DModelVisible(true);

        m_carId = m_prefs.globals.lastCarId;
        m_carSpecsTable.InitCarInfo(m_db.GetById<PlayerCar>(m_carId));
        
        // Resetting to -1 before RefreshItems keeps SelectItem from ignoring the current item
        // because its index equals the old selection.
        selectedIndex.value = -1;
        InitItems();
        RefreshItems();
    }

    protected override void OnDeactivate()
    {
        HideTopPanel();
        HideBottomPanel();

        // Selecting items only previews them, so the profile saved for the car is applied again
        // before leaving.
        var selectedProfile = GetItemById(GetCurrentProfileId());
        if (selectedProfile != null)
        {
            UpdateCarByProfile(selectedProfile.profile);
        }

        m_car3dView.Set3DModelVisible(false);
        m_car3dView.ApplyDefaultProfile();

        base.OnDeactivate();
    }

    /// <summary>
    /// Example: item 0 receives the profile whose name equals the name of ProfileName value 0. An
    /// item with no matching profile does not get Init called.
    /// </summary>
    private void InitItems() 
    {
        var profiles = CarProfileCacheManager.GetProfileList(m_db, m_carFactory, m_carId);
        for(var i = 0; i < m_items.Count; ++i)
        {
            var needNameProfile = ((CarSpecsTableContext.ProfileName)(i)).ToString();
            foreach(var profile in profiles)
            {
                if(profile.name.Equals(needNameProfile))
                {
                    m_items[i].Init(m_prefs, m_db, profile);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Refreshes every item against the car's saved profile id and selects the last item flagged
    /// current. The selection is left unchanged when no item is current.
    /// </summary>
    private void RefreshItems() 
    {
        int priorityIndex = -1;
        var currentProfileId = GetCurrentProfileId();
        for (int i = 0; i < m_items.Count; i++)
        {
            m_items[i].Refresh(currentProfileId);
            if (m_items[i].isCurrent.value)
                priorityIndex = i;
        }
        if (priorityIndex != -1)
            SelectItem(priorityIndex); 
    }

    #region Actions
    private void GotoGarage()
    {
        Hide();
        owner.Push<UIGarageContext>();
    }

    /// <summary>
    /// Buying takes priority, then the level hint. An unlocked item becomes the car's profile and
    /// the items and hints are rebuilt. A locked item that can't be unlocked and isn't level-locked
    /// does nothing.
    /// </summary>
    public void SubmitInput()
    {
        var item = GetSelectedItem();
        if (item != null)
        {
            if (item.canBeUnlocked)
            {
                TryBuySetup(item);
            }
            else if (item.lockedByLevel.value)
            {
                UIMessageBox.ShowHint(LocalizationKeys.locked_level_message_track.LocalizedFormat(item.requiredLevel.value), string.Empty, null, owner);    
            }
            else if (!item.locked.value)
            {
                SaveProfileId(item.profile.id);
                RefreshItems();
                RefresHint(item);
            }
        }
    }

    /// <summary>
    /// Opens the dyno stand only for the selected item when it is unlocked and is the car's current
    /// profile.
    /// </summary>
    private void GoToDyno()
    {
        var item = GetSelectedItem();
        if (item == null || item.locked.value || !item.isCurrent.value)
        {
            return;
        }

        Hide();
        if (m_prefs.globals.lastTrackId == -1)
            m_prefs.globals.lastTrackId = FindDefaultUnlockedTrackId();

        owner.Push<UIDynostandContext>();
    }

    /// <summary>
    /// Ignores out-of-range indexes and the already selected index, so holding a direction does not
    /// replay the hover sound or reapply the profile.
    /// </summary>
    public void SelectItem(int index)
    {
        if (index < 0 || index >= m_items.Count || index == selectedIndex.value)
            return;

        selectedIndex.value = index;

        var item = GetSelectedItem();
        if (item)
        {
            item.PlayHover();
            RefreshItemView(item);
        }
    }

    private void RefreshItemView(UISetupsItem item)
    {
        if (item == null)
            return;
        
        UpdateCarByProfile(item.profile);
        m_carSpecsTable.InitProfileInfo(item.profile);
        RefresHint(item);
    }

    /// <summary>
    /// B (back) is always offered. An unlocked, non-current item adds select on A, and the current
    /// item adds dyno on Y when its profile allows it. A locked item adds buy on A unless it is
    /// level-locked, in which case only back remains.
    /// </summary>
    private void RefresHint(UISetupsItem item)
    {
        var arrActionData = new List<ActionHintData>();
        arrActionData.Add(new ActionHintData { hint   = LocalizationKeys.nav_hint_goto_back.Localized(),
                                               type   = GameInput.ActionType.NavCancelBtnB,
                                               action = GotoGarage});
        if (!item.locked.value)
        {
            if (!item.isCurrent.value)
            {
                arrActionData.Add(new ActionHintData
                                  {hint   = LocalizationKeys.nav_hint_select.Localized(), 
                                   type   = GameInput.ActionType.NavSelectBtnA,
                                   action = SubmitInput});
            }
            else if (UIDynostandContext.IsCanDynoAdjust(item.profile.name, item.profile.dyno))
            {
                arrActionData.Add(new ActionHintData
                                  {
                                      hint = LocalizationKeys.nav_hint_dyno.Localized(),
                                      type = GameInput.ActionType.NavAdditional1BtnY, 
                                      action = GoToDyno
                                  });
            }
        }
        else if(!item.lockedByLevel.value)
        {
            arrActionData.Add(new ActionHintData
                              {
                                  hint = LocalizationKeys.ShopBuy.Localized(),
                                  type = GameInput.ActionType.NavSelectBtnA, 
                                  action = SubmitInput
                              });
        }
        ShowBottomPanel(arrActionData.ToArray());        
    }

    private UISetupsItem GetSelectedItem()
    {
        return GetItemAt(selectedIndex.value);
    }


    /// <summary>
    /// Returns null for any index outside the list, including -1.
    /// </summary>
    private UISetupsItem GetItemAt(int index)
    {
        return (index >= 0 && index < m_items.Count) ? m_items[index] : (UISetupsItem)null;
    }

    /// <summary>
    /// Returns the first item whose profile id matches, or null when none does.
    /// </summary>
    private UISetupsItem GetItemById(int id)
    {
        foreach (var item in m_items)
            if (item.profile.id == id)
                return item;
        return (UISetupsItem)null;
    }

    private int GetCurrentProfileId()
    {
        return m_prefs.carSettings.GetProfileIdForCar(m_carId);
    }

    private void SaveProfileId(int profileId)
    {
        m_prefs.carSettings.SetProfilePerCar(m_carId, profileId);
        SoundController.Play2DUISound(SoundSample.ProSetup, 0.1f, 1f);
    }

    /// <summary>
    /// Applies the profile to the 3D car, then resets its customization to the default.
    /// </summary>
    private void UpdateCarByProfile(CarProfileProxy info)
    {
        m_car3dView.ApplyProfile(info.id);
        m_car3dView.ApplyDefaultCustomization();
    }

    /// <summary>
    /// The guard lets the index reach Count, which SelectItem rejects. Example: with 3 items and
    /// index 2, SelectItem(3) is ignored and the selection stays on the last item.
    /// </summary>
    [GameHotkey(GameInput.ActionType.NavRight, false)]
    void NextSetup()
    {
        if (selectedIndex.value < m_items.Count)
            SelectItem(selectedIndex.value + 1);
    }

    [GameHotkey(GameInput.ActionType.NavLeft, false)]
    void PrevSetup()
    {
        if (selectedIndex.value > 0)
            SelectItem(selectedIndex.value - 1);
    }

    /// <summary>
    /// Checks coins before opening the dialog. On a successful transaction the profile becomes the
    /// car's current one and the items and hints are refreshed; a failed transaction changes
    /// nothing.
    /// </summary>
    private void TryBuySetup(UISetupsItem setupItem)
    {
        CarProfileProxy carProfile = setupItem.profile;
        if (m_prefs.money.coins < carProfile.cost)
        {
            UIMessageBox.ShowHint(LocalizationKeys.not_enough_money.Localized(), owner: owner);
        }
        else
        { 
            var btns = new List<DialogButtonData>();
            btns.Add(new DialogButtonData 
                    {
                        action = () =>
                        {
                            var currencyType = ECurrencyType.Coins;
                            if (DependencyInjector.Resolve<TransactionManager>().TryToPerformUnlockTransaction(TransactionManager.UnlockType.Profile,
                                                                                                            carProfile.id,
                                                                                                            carProfile.cost,
                                                                                                            currencyType))
                            {
                                if(!Application.isEditor)
                                    GameAnalyticsService.LogUnlockProfile(m_db.GetNameById<PlayerCar>(m_carId), carProfile.name);

                                SaveProfileId(carProfile.id);
                                RefreshItems();
                                RefresHint(GetSelectedItem());
                            }
                        },
                        text = LocalizationKeys.ShopBuy.Localized()
                    });
            btns.Add(new DialogButtonData
            {
                action = () => { },
                text = LocalizationKeys.Cancel.Localized()
            });

            // An empty discounted price means there is no subscription price, so only Buy and
            // Cancel are offered with the profile's cost.
            if (setupItem.discountedPrice.value == string.Empty)
            {
                UIMessageBox.ShowDialog(LocalizationKeys.message_buy_track.LocalizedFormat(carProfile.name, carProfile.cost), btns.Last()?.action, btns.ToArray());
            }
            else
            {
                // Inserting at index 1 gives Buy, Subscription, Cancel, so Cancel remains the last
                // button and the dismiss action.
                btns.Insert(1, new DialogButtonData
                {
                    action = () => { owner?.HideStackAndPush<UISubscriptionContext>(); },
                    text = LocalizationKeys.subscription_title.Localized()
                });
                UIMessageBox.ShowDialog(LocalizationKeys.buy_element_with_subscription_price.LocalizedFormat(carProfile.name,
                                                                                                              setupItem.text.value,
                                                                                                              setupItem.discountedPrice.value),
                                        btns.Last()?.action, btns.ToArray());
            }
        }
    }

    /// <summary>
    /// Returns the first track, in query order, that is not locked by default, or -1 when every
    /// track is.
    /// </summary>
    public int FindDefaultUnlockedTrackId()
    {
        foreach (var track in m_db.QueryAll<Track>())
        {
            if (!track.defaultLocked)
                return track.id;
        }

        return -1;
    }

    #endregion // Actions
}
