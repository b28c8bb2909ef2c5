namespace UI.Unlock
{
    // Something the player is about to buy: its id, price, and the subscriber price offered next to it.
    public abstract class BaseUnlockItem
    {
        public int id;
        public UnlockCost cost;
        public UnlockCost discountPrice;
    }
}
