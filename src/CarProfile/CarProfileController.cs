using System.Collections.Generic;

namespace CarProfile
{
    // One dyno parameter of a car setup (PlayerCarProfile.dynoInfo.controllers). The player's choice is a phase
    // (0..1 along the range) kept by name in ProfilesInfo.Profile.controllers; changers[0] maps it to the value.
    public class CarProfileController
    {
        public string name = "";
        public CarProfileControllerType type;
        public bool enabled = true;
        // shown in the dyno's top row
        public bool separated;
        public int sort;
        // group and percent controllers show and take their phase as a percentage
        public bool isGroup;
        public bool isPercent;
        public List<CarProfileChanger> changers = new List<CarProfileChanger>();

        // The physical values (name -> value) of the player's phases (name -> phase) for a setup's controllers,
        // as CarSettingsModel stores them in ProfilesInfo.Profile.values; controllers without a phase are left out.
        public static Dictionary<string, float> EvaluateValues(List<CarProfileController> controllers, IDictionary<string, float> phases)
        {
            var result = new Dictionary<string, float>();
            if (controllers == null || phases == null)
            {
                return result;
            }
            foreach (CarProfileController controller in controllers)
            {
                if (controller == null || controller.changers == null || controller.changers.Count == 0)
                {
                    continue;
                }
                if (phases.TryGetValue(controller.name, out float phase))
                {
                    result[controller.name] = controller.changers[0].EvaluateOriginalValue(phase, controller.isPercent);
                }
            }
            return result;
        }
    }
}
