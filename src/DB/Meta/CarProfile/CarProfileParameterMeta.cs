namespace DB.Meta.CarProfile
{
    // How a dyno parameter is shown: units key ("deg", "mm", "none"...: car_profile_prm_units_<units>), number
    // format, and whether it is a yes/no switch.
    public class CarProfileParameterMeta : BaseMeta
    {
        public CarProfileParameterType type;
        public string units = "none";
        public string format = "F2";
        public bool isBool;
    }
}
