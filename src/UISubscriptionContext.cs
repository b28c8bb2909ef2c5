/*
 * Drives the subscription screen. On Awake, the child cards are filled from the Steam subscription
 * manager's cached offers in ascending id order. A click on a card selects it, and a second click
 * acts on it. Activation decides whether the screen runs on its own (m_itSelf) or beside an active
 * main menu, which changes the top panel, the background and the back hint. While active, it
 * follows the manager's change event to mark the card matching the current subscription id, and it
 * hides itself whenever the main menu's active state changes. Confirming asks to unsubscribe,
 * extends a canceled subscription, or starts a purchase.
 */
using System.Collections.Generic;
using Binding;
using GameOverlay;
using UnityEngine;
using ArrayExtension;

public class UISubscriptionContext : Binding.Base.BaseBindingBehaviourTarget
{

    private List<UISubscriptionCard> m_cards = new List<UISubscriptionCard>();
    private SteamSubscribtionManager m_subscribtionManager;

    private bool m_itSelf;

    private void Awake() {

        // Only active child cards are collected, and their order fixes the indices used by
        // navigation and selection.
        GetComponentsInChildren(false,m_cards);
        foreach (var item in m_cards)
        {
            item.onClickEvent += OnClickCard;
        }

        // Outside the Steam overlay the manager stays null, so the cards stay unfilled and
        // confirming does nothing.
        var steamOverlay = Overlay.instance as SteamOverlay;
        if(steamOverlay == null)
        {
            return;
        }

        m_subscribtionManager = steamOverlay.steamSubscribtionManager;

        // Invalid or empty cached data leaves every card without a node.
        if (m_subscribtionManager.db.isValid != SteamSubscribtionManager.DataState.Valid)
        {            
            return;
        }

        if (m_subscribtionManager.db.data.IsEmpty())
        {          
            return;
        }

        var subDatas = new List<SteamSubscriptionsRequest.SubscriptionNode>(m_subscribtionManager.db.data);
        // Sorting by id gives a fixed card order. Offers beyond the card count are dropped, and
        // extra cards stay empty.
        subDatas.Sort(delegate (SteamSubscriptionsRequest.SubscriptionNode x1, SteamSubscriptionsRequest.SubscriptionNode x2) { return x1.id.CompareTo(x2.id); });
        for (int i = 0; i < subDatas.Count && i < m_cards.Count; i++)
        {
            m_cards[i].Fill(subDatas[i], m_subscribtionManager.currency);
        }

    }

    protected override void OnActivate()
    {
        base.OnActivate();

        m_itSelf = true;
        // The first card is selected only when nothing is selected yet, so an earlier selection is
        // kept.
        if(GetSelectedCardIndex() == -1)
        {
            SelectedCard(0);
        }

        var mainMenu = owner.Get<UIMainMenuContext>();
        if (mainMenu)
        {
            mainMenu.onActiveChanged += MainMenu_OnActiveChanged;
            // The screen counts as embedded only while the main menu is active. Without a main
            // menu it always runs on its own.
            m_itSelf = !mainMenu.isActive;
        }

        var topPanel = owner.Get<UITopPanelContext>();
        // When embedded, the main menu's top panel stays in front. Otherwise this screen adds a
        // background if needed and shows its own titled top panel.
        if (topPanel && topPanel.isActive && !m_itSelf)
        {
            topPanel.BringForwardByDepth();
        }
        else
        {
            if (!owner.IsActive<UIBackgroundContext>())
                owner.Add<UIBackgroundContext>();

            BringForwardByDepth();
            ShowTopPanel(ETopPanelState.Title,LocalizationKeys.subscription_title.Localized());

        }

        var actions = new List<ActionHintData>();
        if (m_itSelf)
        {
            actions.Add(new ActionHintData()
            {
                hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                type = GameInput.ActionType.NavCancelBtnB,
                action = NavCancelBtnB
            });
        }
        else
        {
            actions.Add(new ActionHintData()
            {
                hint = LocalizationKeys.nav_hint_exit.Localized(),
                type = GameInput.ActionType.NavCancelBtnB,
                action = NavCancelBtnB
            });
        }
        actions.Add(new ActionHintData()
        {
            hint = LocalizationKeys.nav_hint_select.Localized(),
            type = GameInput.ActionType.NavSelectBtnA,
            action = NavSelectBtnA
        });
        ShowBottomPanel(actions.ToArray());


        if (m_subscribtionManager != null)
        {
            // Subscribing and then refreshing at once makes the cards match the current state.
            // OnDeactivate removes both handlers added here.
            m_subscribtionManager.onChangeStateSubscriptions += RefreshSubscriptionState;
            RefreshSubscriptionState(m_subscribtionManager.hasSubscription);
        }

    }

    private void RefreshSubscriptionState(bool hasSubscription)
    {
        m_cards.ForEach(delegate (UISubscriptionCard x) {
            if (x.node != null)
            {
                x.haveActiveOther = hasSubscription;
                // Only the card whose node id equals the current subscription id receives the
                // state. Every other filled card gets null.
                x.SetActive(hasSubscription && x.node.id == m_subscribtionManager.state.subscriptionId? m_subscribtionManager.state : null);
            }
        }
        );
    }

    protected override void OnDeactivate()
    {
        if (m_subscribtionManager != null)
            m_subscribtionManager.onChangeStateSubscriptions -= RefreshSubscriptionState;

        var mainMenu = owner.Get<UIMainMenuContext>();
        if (mainMenu)
        {
            mainMenu.onActiveChanged -= MainMenu_OnActiveChanged;

            if (mainMenu.isActive)
            {
                // When returning to an active main menu, its bottom hints are restored, since this
                // screen replaced them.
                mainMenu.UpdateBottomPanel();
            }
        }

        if (owner.IsActive<UIBackgroundContext>())
            owner.Hide<UIBackgroundContext>();

        base.OnDeactivate();

    }

    private void MainMenu_OnActiveChanged(BaseContext context)
    {
        // Any change in the main menu's active state closes this screen.
        Hide();
    }

    private void SelectedCard(int index)
    {
        if(index < 0 || index >= m_cards.Count)
        {
            return;
        }

        for(int i = 0; i< m_cards.Count; i++)
        {
            m_cards[i].seleced = index == i;
        }
    }

    private void OnClickCard(UISubscriptionCard card)
    {
        // The first click selects a card; clicking the already selected card confirms it.
        if (!card.seleced)
        {
            SelectedCard(m_cards.IndexOf(card));
        }
        else
        {
            NavSelectBtnA();
        } 
    }

    public int GetSelectedCardIndex()
    {
        return m_cards.FindIndex(x => x.seleced);
    }

    public UISubscriptionCard GetSelectedCard()
    {
        return m_cards[GetSelectedCardIndex()];
    }

    [GameHotkey(GameInput.ActionType.NavRight)]
    public void NavRight()
    {
        // SelectedCard ignores an index past the last card, so moving right stops at the end.
        SelectedCard(GetSelectedCardIndex() + 1);
    }

    [GameHotkey(GameInput.ActionType.NavLeft)]
    public void NavLeft()
    {
        var i = GetSelectedCardIndex() - 1;
        if (i >= 0)
        {
            SelectedCard(i);
        }
        else
        {
            // At the first card, left navigation is handed to the main menu when embedded.
            if (!m_itSelf)
            {
                var mainMenu = owner.Get<UIMainMenuContext>();
                if (mainMenu)
                {
                    mainMenu.OnFailedMoveByNavigation(NavigateDirection.Left);
                }
            }
        }
    }

    private void NavCancelBtnB()
    {
        // On its own, B just hides the screen. When embedded, it exits through the main menu.
        if (m_itSelf)
        {
            Hide();
        }
        else
        {
            var mainMenu = owner.Get<UIMainMenuContext>();
            if (mainMenu)
            {
                mainMenu.Exit();
            }
        }
    }

    public void NavSelectBtnA()
    {
        var card = GetSelectedCard();
        if (card && m_subscribtionManager != null)
        {
            // The branch depends on the manager's state, not on the chosen card. Active asks to
            // confirm unsubscribing, Canceled with a subscription extends it, and anything else
            // buys the selected card's offer. The No button has no action.
            if (m_subscribtionManager.state.status == "Active")
            {
                UIMessageBox.ShowDialog(LocalizationKeys.unsubscribe_question.Localized(),null,new[] {
                    new DialogButtonData(){text = LocalizationKeys.Yes.Localized(),action = m_subscribtionManager.Unsubscribe },
                    new DialogButtonData(){text = LocalizationKeys.No.Localized()}
                });
            }
            else if(m_subscribtionManager.hasSubscription && m_subscribtionManager.state.status == "Canceled")
            {
                m_subscribtionManager.Extend();
            }
            else
            {
                m_subscribtionManager.BuySubcription(card.node);
            }
            
        }
    }
}
