// A rating opponent's run as the loading screen shows it: the car and setup it is driven with.
public class MultiplayerGhost
{
    public class Settings
    {
        public int carId;
        public int profileId;
    }

    public Settings settings = new Settings();
}
