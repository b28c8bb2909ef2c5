using System.Collections.Generic;
using UnityEngine;

// The dyno's power and torque curves of the car's engine (a UI graphic), sampled from 0 to the rev limiter: the
// points are x = share of the limiter, y = share of the peak; the marks under the graph are rpm values.
public class EngineGraph : UnityEngine.UI.MaskableGraphic
{
    public int samples = 40;

    public readonly List<Vector2> powerPoints = new List<Vector2>();
    public readonly List<Vector2> torquePoints = new List<Vector2>();

    // peak power (hp) and torque (Nm) of the sampled curves
    public float maxPower { get; private set; }
    public float maxTorque { get; private set; }

    private const float WattsPerHp = 745.7f;

    // Samples the car's engine; maxRpm is the right end of the graph (the rev limiter).
    public void SetCar(PelvaLix.Car car, out float maxRpm)
    {
        powerPoints.Clear();
        torquePoints.Clear();
        maxPower = 0f;
        maxTorque = 0f;
        maxRpm = car != null ? car.engineRevLimiter : 0f;
        if (maxRpm <= 0f)
        {
            SetVerticesDirty();
            return;
        }
        int count = Mathf.Max(2, samples);
        var torques = new float[count + 1];
        var powers = new float[count + 1];
        for (int i = 0; i <= count; i++)
        {
            float rpm = maxRpm * i / count;
            float torque = car.CalcEngineTorque(rpm);
            float power = torque * rpm * Mathf.PI / 30f / WattsPerHp;
            torques[i] = torque;
            powers[i] = power;
            maxTorque = Mathf.Max(maxTorque, torque);
            maxPower = Mathf.Max(maxPower, power);
        }
        for (int i = 0; i <= count; i++)
        {
            float x = (float)i / count;
            torquePoints.Add(new Vector2(x, maxTorque > 0f ? torques[i] / maxTorque : 0f));
            powerPoints.Add(new Vector2(x, maxPower > 0f ? powers[i] / maxPower : 0f));
        }
        SetVerticesDirty();
    }
}
