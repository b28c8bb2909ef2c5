// Version of the game build: `version` numbers the news shown once per version, `networkVersion` must match between
// players of one multiplayer room.
public static class GameVersion
{
    public const int version = 1;
    public const string networkVersion = "1.0.0";
}
