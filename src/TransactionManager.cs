using DI;

// Pays for content with the player's money and records the unlock in the locks model (DI service).
public class TransactionManager
{
    public enum UnlockType
    {
        Car,
        Profile,
        Track,
        CarPart,
        CarColor,
        WheelRimColor,
        WheelSpokeColor,
        SmokeColor,
        GlassColor
    }

    // Refused (false, nothing changed) when the price is negative or more than the player has.
    public bool TryToPerformUnlockTransaction(UnlockType type, int id, int price, ECurrencyType currency)
    {
        return TryToPerformUnlockTransactions(type, new[] { id }, price, currency);
    }

    // One payment of `total` for all the ids.
    public bool TryToPerformUnlockTransactions(UnlockType type, int[] ids, int total, ECurrencyType currency)
    {
        GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
        if (prefs == null || prefs.money == null || prefs.locks == null || ids == null || total < 0)
        {
            return false;
        }
        int balance = GetBalance(prefs, currency);
        if (balance < total)
        {
            GameLog.Print(AlertLevel.Notify, "Transactions", "Refused " + type + " for " + total + " " + currency + ": the player has " + balance);
            return false;
        }
        SetBalance(prefs, currency, balance - total);
        foreach (int id in ids)
        {
            prefs.locks.RecordUnlock(type, id);
        }
        GameLog.Print(AlertLevel.Notify, "Transactions", "Unlocked " + type + " [" + string.Join(",", ids) + "] for " + total + " " + currency);
        return true;
    }

    private static int GetBalance(GamePrefs prefs, ECurrencyType currency)
    {
        return currency == ECurrencyType.RatingPoints ? prefs.money.ratingPoints : prefs.money.coins;
    }

    private static void SetBalance(GamePrefs prefs, ECurrencyType currency, int value)
    {
        if (currency == ECurrencyType.RatingPoints)
        {
            prefs.money.ratingPoints = value;
        }
        else
        {
            prefs.money.coins = value;
        }
    }
}
