// 2D (interface) sound samples.
public enum SoundSample
{
    DefaultBtn,
    UI_321,
    UI_Ready,
    UI_COUNTDOWN,
    UI_COUNTDOWN_FINAL,
    RaceStart,
    ProSetup,
    ColorCustomize,
    VinylSelect,
    VinylCreate,
    SwitchPages,
    MPTimerTick
}
