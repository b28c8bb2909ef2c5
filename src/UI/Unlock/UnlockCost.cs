namespace UI.Unlock
{
    // A price: amount and currency.
    public struct UnlockCost
    {
        public int value;
        public ECurrencyType currency;

        public UnlockCost(int value, ECurrencyType currency)
        {
            this.value = value;
            this.currency = currency;
        }
    }
}
