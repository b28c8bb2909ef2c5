using Binding;
using DB;
using DB.Meta;
using LocalCaching.Model;

// One setup tile of the setups screen (a child of UISetupsContext, mapped by order Stock..Ultimate): shows whether
// it is the car's current setup, whether it is still to be bought or waits for a player level, and its price.
public class UISetupsItem : Binding.Base.BaseBindingBehaviourTarget
{
    public readonly BoolProperty isCurrent = new BoolProperty(false);
    public readonly BoolProperty locked = new BoolProperty(false);
    public readonly BoolProperty lockedByLevel = new BoolProperty(false);
    public readonly IntProperty requiredLevel = new IntProperty();
    public readonly StringProperty title = new StringProperty();
    // price to pay
    public readonly StringProperty text = new StringProperty();
    // subscriber price offered next to it; empty when there is no offer
    public readonly StringProperty discountedPrice = new StringProperty();

    private GamePrefs m_prefs;

    public CarProfileProxy profile { get; private set; }

    // Locked, with the level reached: it can be bought.
    public bool canBeUnlocked
    {
        get { return profile != null && locked.value && !lockedByLevel.value; }
    }

    public void Init(GamePrefs prefs, BaseModel db, CarProfileProxy proxy)
    {
        m_prefs = prefs;
        profile = proxy;
        title.value = proxy != null ? proxy.name : string.Empty;

        PlayerCarProfile setup = db != null && proxy != null ? db.GetById<PlayerCarProfile>(proxy.id) : null;
        requiredLevel.value = setup != null ? setup.requiredLevel : 0;

        int cost = proxy != null ? proxy.cost : 0;
        int discount = 0;
        PlayerCar car = db != null && proxy != null ? db.GetById<PlayerCar>(proxy.carId) : null;
        SubscriptionDiscounts.instance.GetCostAndDiscount(car != null ? (int)car.coinsFactor : 1, ref cost, ref discount);
        text.value = UIUtils.MoneyToString(cost);
        discountedPrice.value = discount >= 0 ? UIUtils.MoneyToString(discount) : string.Empty;
    }

    public void Refresh(int currentProfileId)
    {
        if (profile == null || m_prefs == null)
        {
            isCurrent.value = false;
            locked.value = true;
            lockedByLevel.value = false;
            return;
        }
        isCurrent.value = profile.id == currentProfileId;
        locked.value = m_prefs.locks.GetProfileLockState(profile.id);
        lockedByLevel.value = locked.value && m_prefs.playerProfile.level < requiredLevel.value;
    }

    public void PlayHover()
    {
        SoundController.Play2DUISound(SoundSample.DefaultBtn, 0f, 0.5f);
    }
}
