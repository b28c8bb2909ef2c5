namespace UI.Unlock.Items
{
    // A paint change to buy (colours are paid per change, nothing is recorded as owned).
    public class ColorUnlockItem : BaseUnlockItem
    {
    }
}
