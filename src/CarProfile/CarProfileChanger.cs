using System.Collections.Generic;
using DB;
using DB.Meta.CarProfile;
using DI;
using UnityEngine;

namespace CarProfile
{
    // Maps a controller's phase (0..1) to a value through `values`, a table spread evenly over the phase (linear
    // between entries). Values are in the parameter's own units; the dyno shows value * multiplier. With `percent`
    // the value is the phase as a percentage (0..100), as group and percent controllers take it.
    public class CarProfileChanger
    {
        public int parameterId;
        public float defaultValue;
        public List<float> values = new List<float>();
        public float multiplier = 1f;
        // grid of the values, in value units from the first one; 0 = continuous
        public float step;

        private CarProfileParameterMeta m_parameter;

        // The parameter meta (type, units, format) from the game database.
        public CarProfileParameterMeta parameter
        {
            get
            {
                if (m_parameter == null || m_parameter.id != parameterId)
                {
                    BaseModel model = DependencyInjector.Resolve<BaseModel>();
                    m_parameter = model != null ? model.GetById<CarProfileParameterMeta>(parameterId) : null;
                    if (m_parameter == null)
                    {
                        GameLog.Print(AlertLevel.Error, "CarProfile", "No CarProfileParameterMeta " + parameterId);
                        m_parameter = new CarProfileParameterMeta { id = parameterId };
                    }
                }
                return m_parameter;
            }
        }

        public float EvaluatePhase(float value, bool percent = false)
        {
            if (percent)
            {
                return Mathf.Clamp01(value * 0.01f);
            }
            int count = values != null ? values.Count : 0;
            if (count < 2)
            {
                return 0f;
            }
            int segments = count - 1;
            bool ascending = values[segments] >= values[0];
            if (ascending ? value <= values[0] : value >= values[0])
            {
                return 0f;
            }
            for (int i = 0; i < segments; i++)
            {
                float a = values[i];
                float b = values[i + 1];
                bool inside = ascending ? value <= b : value >= b;
                if (inside)
                {
                    float t = Mathf.Approximately(a, b) ? 0f : (value - a) / (b - a);
                    return Mathf.Clamp01((i + t) / segments);
                }
            }
            return 1f;
        }

        // The value at the phase (what the dyno shows and the car gets).
        public float EvaluateValue(float phase, bool percent = false)
        {
            return EvaluateOriginalValue(phase, percent);
        }

        // The value at the phase in the parameter's units, on the `step` grid (phase * 100 with `percent`).
        public float EvaluateOriginalValue(float phase, bool percent = false)
        {
            phase = Mathf.Clamp01(phase);
            if (percent)
            {
                return phase * 100f;
            }
            int count = values != null ? values.Count : 0;
            if (count == 0)
            {
                return defaultValue;
            }
            if (count == 1)
            {
                return values[0];
            }
            float position = phase * (count - 1);
            int index = Mathf.Min(Mathf.FloorToInt(position), count - 2);
            float value = Mathf.Lerp(values[index], values[index + 1], position - index);
            if (step > 0f)
            {
                float first = values[0];
                float last = values[count - 1];
                value = Mathf.Clamp(first + Mathf.Round((value - first) / step) * step, Mathf.Min(first, last), Mathf.Max(first, last));
            }
            return value;
        }
    }
}
