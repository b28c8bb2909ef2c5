// A league top run shown as a replay: both players' cars and ratings, the track, the league (0 = the best of all).
public class TopReplay
{
    public class CarData
    {
        public int carId;
        public int profileId;
    }

    public class MapInfo
    {
        // track scene
        public string mapName = string.Empty;
    }

    public CarData userData = new CarData();
    public CarData oppData = new CarData();
    public MapInfo mapInfo = new MapInfo();
    public int leagueId;
    public string userName = string.Empty;
    public int? userElo;
    public string oppName = string.Empty;
    public int? oppElo;
}
