using GameOverlay;

namespace DB.Meta
{
    // A track scene in one configuration ("Default" or "Reversed").
    public partial class Track : BaseMeta
    {
        public string name = "";
        public string scene = "";
        public string configuration = "Default";
        public bool enabled = true;
        public bool hidden;
        public bool defaultLocked = true;
        public int sortId;
        public int requiredLevel = 1;
        public int cost;
        public DLCCode dlcCode;
        public string icon = "";
        public string largeIcon = "";
    }
}
