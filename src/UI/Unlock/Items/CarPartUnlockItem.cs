namespace UI.Unlock.Items
{
    // A body part or wheel to buy; wheelMode tells which axle gets the wheels.
    public class CarPartUnlockItem : BaseUnlockItem
    {
        public UIBodyCustomizationContext.WheelMode wheelMode;
    }
}
