// Where static game data comes from. AssetOnlyMode: car setups only from the profiles asset (CarProfilesAsset),
// not from the per-profile XML files.
public static class StaticDictionariesHolder
{
    public static bool AssetOnlyMode;
}
