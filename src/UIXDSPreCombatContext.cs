/*
 * Car picker shown before an XDS race. On activation it shows exit and select hints and opens a
 * cars catalog that reports highlighted and confirmed cars. A few frames later it scrolls the
 * catalog to the last used car. Continue checks the chosen id against the player's enabled,
 * unlocked cars. A miss shows a lock reason; a match hides every panel and passes the id to
 * onCarSelected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Binding.Base;
using DB;
using DB.Meta;
using DI;
using UnityEngine;

public class UIXDSPreCombatContext : BaseBindingBehaviourTarget
{
	protected override void OnActivate()
	{
		this.m_prefs = DependencyInjector.Resolve<GamePrefs>();
		base.OnActivate();
		this.ShowTopPanel(ETopPanelState.Title, LocalizationKeys.xds_ui_select_car.Localized(), null);
		this.ShowBottomPanel(new ActionHintData[]
		{
			new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_exit.Localized(),
				type = GameInput.ActionType.NavCancelBtnB,
				action = new Action(this.GotoGarage)
			},
			new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_select.Localized(),
				type = GameInput.ActionType.NavSelectBtnA,
				action = new Action(this.OnContinueClick)
			}
		});
		this.m_selectedId = this.m_prefs.globals.lastCarId;
		this.m_carsCatalog = this.owner.Get<UICarsCatalogContext>();
		// An active catalog is hidden first. Add is then called in every case, and its result
		// replaces the cached reference.
		if (this.m_carsCatalog != null && this.m_carsCatalog.isActive)
		{
			this.owner.Hide<UICarsCatalogContext>();
		}
		this.m_carsCatalog = this.owner.Add<UICarsCatalogContext>();
		this.m_carsCatalog.BringForwardByDepth();
		// Removing the handlers before adding them prevents duplicates when Add returns the same
		// instance.
		this.m_carsCatalog.onAssignmentAction -= this.OnSelectedCar;
		this.m_carsCatalog.onAssignmentAction += this.OnSelectedCar;
		this.m_carsCatalog.onSelectionCarAction -= this.OnContinueWithCar;
		this.m_carsCatalog.onSelectionCarAction += this.OnContinueWithCar;
		this.m_topPanelContext.BringForwardByDepth();
		this.m_bottomPanelContext.BringForwardByDepth();
		base.StartCoroutine(this.ScrollToCar());
	}

	private IEnumerator ScrollToCar()
	{
		// Waits three frames, then scrolls to the id as it stands then, which a highlight may
		// already have changed.
		yield return null;
		yield return null;
		yield return null;
		this.m_carsCatalog.ScrollToCar(this.m_selectedId);
		yield break;
	}

	private void ClearCarList()
	{
		this.m_carsCatalog.ClearList();
	}

	protected List<CarInRaceItem> GetItemList()
	{
		List<CarInRaceItem> list = new List<CarInRaceItem>();
		List<PlayerCar> list2 = DependencyInjector.Resolve<BaseModel>().QueryAll<PlayerCar>();
		// Ordered by the sort field. The list keeps only cars that are enabled and not locked in
		// prefs.
		list2.Sort((PlayerCar lhs, PlayerCar rhs) => lhs.sort.CompareTo(rhs.sort));
		foreach (PlayerCar playerCar in list2)
		{
			if (playerCar.enabled && !this.m_prefs.locks.GetCarLockState(playerCar.id))
			{
				list.Add(new CarInRaceItem(this, playerCar));
			}
		}
		return list;
	}

	public void GotoGarage()
	{
		States.Change<GarageGUIState>();
	}

	protected override bool OnEscape()
	{
		this.GotoGarage();
		return true;
	}

	public void OnSelectedCar(GarageCatalogSubItemController carItem)
	{
		this.m_selectedId = carItem.id;
	}

	public void OnContinueWithCar(GarageCatalogSubItemController carItem)
	{
		this.OnSelectedCar(carItem);
		this.OnContinueClick();
	}

	public void OnContinueClick()
	{
		// -1 means no car is chosen; it also stays -1 if lastCarId held -1.
		bool flag = this.m_selectedId == -1;
		if (!flag)
		{
			List<CarInRaceItem> owned = this.GetItemList();
			// Each built item unloads its resources at once, because the list is used only for the
			// membership test.
			owned.ForEach((CarInRaceItem item) => item.UnloadResources());
			if (!owned.Exists((CarInRaceItem item) => item.meta.id == this.m_selectedId))
			{
				this.ShowLockReason(DependencyInjector.Resolve<BaseModel>().GetById<PlayerCar>(this.m_selectedId));
				return;
			}
			this.Hide();
			this.m_carsCatalog.Hide();
			this.HideBottomPanel();
			this.HideTopPanel();
			// The panels are hidden before the callback receives the chosen id.
			this.onCarSelected.SafeCall(this.m_selectedId);
		}
	}

	// A car the player does not own is refused with the reason the garage gives (event, DLC or subscription, level, price).
	private void ShowLockReason(PlayerCar car)
	{
		if (car.eventCode != GameEventCode.Unknown)
		{
			Singleton<GameplayEvents>.instance.ShowEventDialog(this.owner);
		}
		else if (car.dlcCode == GameOverlay.DLCCode.Subscription)
		{
			// Subscription cars are checked before other DLC, so they get the subscription dialog
			// rather than the DLC dialog.
			UIMessageBox.ShowSubscriptionDialog(this.owner);
		}
		else if (car.dlcCode != GameOverlay.DLCCode.NONE)
		{
			UIMessageBox.ShowDLCDialog(this.owner, null, car.dlcCode);
		}
		else
		{
			// For example, with a required level of 10, a level-7 player sees the level message
			// with 10. A level-12 player sees the price message built from the car's cost.
			int level = this.m_prefs.globals.gameFeaturesRequiredLevels[car.AsGameFeature()];
			UIMessageBox.ShowHint(this.m_prefs.playerProfile.level < level
				? LocalizationKeys.locked_level_message_track.LocalizedFormat(level)
				: LocalizationKeys.buy_track_info.LocalizedFormat(UIUtils.MoneyToString(car.cost)), "", null, this.owner);
		}
	}

	private GamePrefs m_prefs;

	private UICarsCatalogContext m_carsCatalog;

	/// <summary>
	/// Sentinel for "nothing selected"; OnContinueClick refuses while it holds -1.
	/// </summary>
	private int m_selectedId = -1;

	public Action<int> onCarSelected;
}
