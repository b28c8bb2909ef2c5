public enum ECurrencyType
{
    Coins,
    RatingPoints
}
