using System.Collections.Generic;

// The player's dyno tuning of every car setup (kept in CarSettingsModel).
public class ProfilesInfo
{
    // Tuning of one setup (id = PlayerCarProfile id).
    public class Profile
    {
        public int id;
        // controller name -> phase (0..1 position along the controller's range)
        public Dictionary<string, float> controllers = new Dictionary<string, float>();
        // controller name -> original (physical) value, rebuilt from the phases on save
        public Dictionary<string, float> values = new Dictionary<string, float>();
        // Kept even with no controllers: the player chose the defaults.
        public bool forceDefault;

        private Profile()
        {
        }

        public Profile(int id)
        {
            this.id = id;
        }

        public Profile Copy()
        {
            return new Profile(id)
            {
                controllers = new Dictionary<string, float>(controllers),
                values = new Dictionary<string, float>(values),
                forceDefault = forceDefault
            };
        }

        public void FixId(int newId)
        {
            id = newId;
        }
    }

    public Dictionary<int, Profile> profiles = new Dictionary<int, Profile>();
}
