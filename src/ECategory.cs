// Pages of the garage screen (UIGarageContext.indexCategory): the car itself, or the car catalog over it.
public enum ECategory
{
    Garage = 0,
    Catalog = 1
}
