// Pages of UIGeneralSettingsContext; the values are its settings indices (settings_graphics = 2, settings_sounds = 3).
public enum ETypeSettings
{
    Game = 0,
    Graphics = 2,
    Sounds = 3
}
