namespace DB.Meta
{
    // Features gated by the player level (levels in FeatuersLocksInfo).
    public enum GameGlobalFeature
    {
        Unknown,
        PaintCar,
        PaintRim,
        PaintSpokes,
        PaintGlass,
        PaintSmoke,
        CarClass1,
        CarClass2,
        CarClass3,
        CarClass4,
        CarClass5
    }
}
