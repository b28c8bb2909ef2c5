using System.Collections.Generic;
using SimpleJSON;

namespace GameInput
{
    // The input configuration InputManager keeps in input_<player>.cfg: a bind profile per device ("<hardware name>#<n>")
    // and the player's input parameters.
    public partial class InputSettings
    {
        public Dictionary<string, DeviceProfile> devices = new Dictionary<string, DeviceProfile>();
        public Parameters Params = new Parameters();

        public class Parameters
        {
            public bool vibrationEnabled = true;
            public bool feedbackEnabled = true;
            // Strength of wheel force feedback, 0..1.
            public float forceFeedback = 1f;
            public bool automaticGearboxEnabled = true;
            public bool automaticClutchEnabled = true;
            // Share of the steering axis (0..1) read as centre.
            public float steeringDeadzone = 0f;
            // 1 = as read; lower = progressive response (see Action).
            public float steeringLinearity = 1f;
            public float accLinearity = 1f;
            public float brakeLinearity = 1f;
            public float clutchLinearity = 1f;
            public float handbrakeLinearity = 1f;

            [JsonIgnore]
            private ESteeringWheelAngle m_steeringWheelAngle = ESteeringWheelAngle.Angle900;

            public event System.Action SteeringWheelAngleChanged;

            // Back to the defaults in place: the subscribers of this object (the wheel's range) stay and hear the angle.
            public void Reset()
            {
                var d = new Parameters();
                vibrationEnabled = d.vibrationEnabled;
                feedbackEnabled = d.feedbackEnabled;
                forceFeedback = d.forceFeedback;
                automaticGearboxEnabled = d.automaticGearboxEnabled;
                automaticClutchEnabled = d.automaticClutchEnabled;
                steeringDeadzone = d.steeringDeadzone;
                steeringLinearity = d.steeringLinearity;
                accLinearity = d.accLinearity;
                brakeLinearity = d.brakeLinearity;
                clutchLinearity = d.clutchLinearity;
                handbrakeLinearity = d.handbrakeLinearity;
                steeringWheelAngle = d.steeringWheelAngle;
            }

            [JsonSerialize]
            public ESteeringWheelAngle steeringWheelAngle
            {
                get { return m_steeringWheelAngle; }
                set
                {
                    if (m_steeringWheelAngle == value)
                    {
                        return;
                    }
                    m_steeringWheelAngle = value;
                    SteeringWheelAngleChanged?.Invoke();
                }
            }
        }
    }
}
