// Entries of the garage's prev/next car switcher (UIGarageContext.switcherActions); Elements = neither highlighted.
public enum AdditionalActions
{
    Prev = 0,
    Next = 1,
    Elements = 2
}
