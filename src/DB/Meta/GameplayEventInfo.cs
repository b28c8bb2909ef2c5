namespace DB.Meta
{
    // When a gameplay event runs: every year from the start day to the end day (UTC, end day included; an end before
    // the start runs over the new year). Its content (event cars, tracks) is available only then.
    public class GameplayEventInfo : BaseMeta
    {
        public GameEventCode code;
        public string nameKey = "";
        public string settings = "";
        public int startMonth = 1;
        public int startDay = 1;
        public int endMonth = 12;
        public int endDay = 31;
    }
}
