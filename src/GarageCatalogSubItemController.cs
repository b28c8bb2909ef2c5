/*
 * One car tile in the garage catalog. SetData stores the context and car, loads the icon and calls
 * UpdateSubItem. UpdateSubItem sets the lock state from the first that applies: a gameplay event
 * code, a DLC or subscription code, or the player's level against the car's required feature
 * level. It then sets the price fields. Start repeats the lock check once the tile is in the
 * scene, and clicks go to the context's selection and its car action.
 */
using Binding;
using Binding.Base;
using DB.Meta;
using UnityEngine;

public class GarageCatalogSubItemController : BaseBindingBehaviourTarget
{
	private UICarsCatalogContext m_context;

	public int id { get; private set; }

	public DB.Meta.PlayerCar car { get; private set; }

	public Texture2D texSprite { get; private set; }

	public GarageCatalogItemController parenteItem { get; private set; }

	public int column;

	public int line;

	public int innerLine;

	public Property<bool> visibleElement = new BoolProperty();

	public Property<Sprite> icon = new SpriteProperty();

	public Property<string> title = new StringProperty();

	public Property<int> cost = new IntProperty();

	public Property<int> discountedPrice = new IntProperty();

	public Property<bool> isKit = new BoolProperty();

	public Property<bool> isLocked = new BoolProperty();

	public Property<int> lockedLevel = new IntProperty();

	public Property<string> dlcName = new StringProperty();

	public Property<bool> isLockedDLC = new BoolProperty();

	public Property<bool> isLockedEvent = new BoolProperty();

	public Property<bool> isLockedSubscription = new BoolProperty();

	public Property<bool> selected = new BoolProperty();

	public float offset;

	private void Start()
	{
		parenteItem = GetComponentInParent<GarageCatalogItemController>();
		// All lock flags reset first, so only the flag matching the car's kind of code can end up
		// true. Start does not refresh lockedLevel, so it uses the value UpdateSubItem stored.
		isLocked.value = false;
		isLockedEvent.value = false;
		isLockedDLC.value = false;
		isLockedSubscription.value = false;
		GameOverlay.DLCCode dlcCode = car.dlcCode;
		GameEventCode eventCode = car.eventCode;
		if (eventCode != GameEventCode.Unknown)
		{
			isLocked.value = !Singleton<GameplayEvents>.instance.IsContentAvailable(eventCode);
			isLockedEvent.value = isLocked.value;
			dlcName.value = Singleton<GameplayEvents>.instance.GetEventName(eventCode);
		}
		else if (dlcCode != 0)
		{
			if (dlcCode == GameOverlay.DLCCode.Subscription)
			{
				isLocked.value = !GameOverlay.Overlay.instance.IsDLCInstalled(dlcCode);
				isLockedSubscription.value = isLocked.value;
				dlcName.value = GameOverlay.Overlay.instance.GetDLCName(dlcCode);
			}
			else
			{
				isLocked.value = !GameOverlay.Overlay.instance.IsDLCInstalled(dlcCode);
				isLockedDLC.value = isLocked.value;
				dlcName.value = GameOverlay.Overlay.instance.GetDLCName(dlcCode);
			}
		}
		else
		{
			dlcName.value = "";
			isLocked.value = !Customization.CarPartDatabase.IsCarUnlockedByDLC(car.id) && m_context.prefs.playerProfile.level < lockedLevel.value;
		}
	}

	public void OnClick()
	{
		GameInput.InputManager.PlayClickSound();
		// The context's SetSelection receives this tile; a double click instead invokes
		// onSelectionCarAction through SafeCall.
		m_context.SetSelection(this);
	}

	public void OnDoubleClick()
	{
		GameInput.InputManager.PlayClickSound();
		DoSelectionCarAction();
	}

	public void DoSelectionCarAction()
	{
		m_context.onSelectionCarAction.SafeCall(this);
	}

	public void SendToContextInfo()
	{
	}

	public void SetData(UICarsCatalogContext context, DB.Meta.PlayerCar car)
	{
		m_context = context;
		this.car = car;
		id = this.car.id;
		LoadResources();
		UpdateSubItem();
	}

	public void UpdateSubItem()
	{
		if (car == null)
		{
			return;
		}
		title.value = car.name;
		GameOverlay.DLCCode dlcCode = car.dlcCode;
		GameEventCode eventCode = car.eventCode;
		if (eventCode != GameEventCode.Unknown)
		{
			isLocked.value = !Singleton<GameplayEvents>.instance.IsContentAvailable(eventCode);
			isLockedEvent.value = isLocked.value;
			dlcName.value = Singleton<GameplayEvents>.instance.GetEventName(eventCode);
		}
		else if (dlcCode != 0)
		{
			if (dlcCode == GameOverlay.DLCCode.Subscription)
			{
				isLocked.value = !GameOverlay.Overlay.instance.IsDLCInstalled(dlcCode);
				isLockedSubscription.value = isLocked.value;
				dlcName.value = GameOverlay.Overlay.instance.GetDLCName(dlcCode);
			}
			else
			{
				isLocked.value = !GameOverlay.Overlay.instance.IsDLCInstalled(dlcCode);
				isLockedDLC.value = isLocked.value;
				dlcName.value = GameOverlay.Overlay.instance.GetDLCName(dlcCode);
			}
		}
		else
		{
			dlcName.value = "";
			lockedLevel.value = m_context.prefs.globals.gameFeaturesRequiredLevels[car.AsGameFeature()];
			// A level lock applies only when no DLC unlocks the car and the player's level is
			// below lockedLevel.
			isLocked.value = !Customization.CarPartDatabase.IsCarUnlockedByDLC(car.id) && m_context.prefs.playerProfile.level < lockedLevel.value;
		}
		// Locked cars show no price: cost 0 and discountedPrice −1.
		if (isLocked.value)
		{
			cost.value = 0;
			discountedPrice.value = -1;
		}
		else
		{
			lockedLevel.value = m_context.prefs.globals.gameFeaturesRequiredLevels[car.AsGameFeature()];
			// Cars whose GetCarLockState is true start from their catalog cost, and others start
			// from 0. SubscriptionDiscounts can then adjust both cost and discount by the car's
			// coinsFactor.
			int outCost = (m_context.prefs.locks.GetCarLockState(car.id) ? car.cost : 0);
			int outDiscount = 0;
			ScriptableSingleton<SubscriptionDiscounts>.instance.GetCostAndDiscount((int)car.coinsFactor, ref outCost, ref outDiscount);
			cost.value = outCost;
			discountedPrice.value = outDiscount;
			isKit.value = Customization.CarPartDatabase.IsCarHaveBodies(car.id);
		}
	}

	public void LoadResources()
	{
		if (car != null)
		{
			// Any earlier texture or sprite is released before loading, so calling SetData again
			// does not keep the old texture.
			if (texSprite != null || icon.value != null)
			{
				UnloadResources();
			}
			texSprite = UIUtils.LoadUITexture("UI/Catalog/" + car.icon);
			icon.value = UIUtils.CreateSprite(texSprite);
		}
	}

	public void UnloadResources()
	{
		// The bound sprite is cleared before the texture it was built from is unloaded.
		icon.value = null;
		UIUtils.UnloadTex(texSprite);
	}
}
