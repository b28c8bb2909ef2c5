// Stand-in for the car physics engine (PelvaLix/CarX): the planar rigid-body car model behind PelvaLix.Car.
using System;
using UnityEngine;

namespace PelvaLix
{
    // Bicycle model on a plane: world position (x, z), heading psi (rad, Unity yaw: 0 = +z, positive turns right),
    // world velocity, yaw rate. Front axle steers and brakes; rear axle is driven through a spinning wheel state, so
    // throttle beyond the rear grip (or a locked wheel under handbrake) takes the rear's side grip away and the body
    // slips. Combined slip: the tyre force opposes the contact patch slip vector, its size follows a Pacejka-like curve.
    internal sealed class CarSimulation
    {
        public const float Gravity = 9.81f;

        // --- parameters (CarDesc values are copied here by Car.SetDesc) ---
        public float mass = 1300f;
        public float cgToFront = 1.25f;
        public float cgToRear = 1.35f;
        public float cgHeight = 0.5f;
        public float yawInertiaFactor = 1.0f;
        public float wheelRadius = 0.33f;
        public float frontGrip = 1.05f;
        public float rearGrip = 1.05f;
        public float slipStiffness = 9f;   // Pacejka B on the normalised slip
        public float slipShape = 1.7f;     // Pacejka C (sliding grip = sin(C*pi/2) of peak)
        public float maxSteerAngle = 55f;  // degrees, mechanical lock
        public float steerSpeed = 4f;      // input units per second
        public float assistAngle = 26f;    // degrees of wheel angle against the travel direction at full input
        public float steerAssist = 1f;     // 0 = plain lock steering, 1 = assisted (see SteerAngle)
        public float driftAngleAtFullInput = 55f;
        public float assistGain = 1.0f;
        public float assistDamping = 0.15f;
        public float brakeForce = 11000f;  // N, whole car
        public float brakeBias = 0.65f;
        public float handbrakeTorque = 3500f;
        public float dragArea = 0.75f;     // 0.5*rho*Cd*A
        public float rollResistance = 0.015f;

        public float maxTorque = 430f;     // Nm
        public float rpmAtMaxTorque = 5000f;
        public float idleRpm = 900f;
        public float revLimiter = 7800f;
        public float revLimiterStep = 500f;
        public float engineInertia = 0.22f;
        public float wheelInertia = 2.2f;
        public float[] gearRatios = { 3.6f, 2.3f, 1.7f, 1.35f, 1.1f, 0.9f };
        public float reverseRatio = 3.2f;
        public float finalDrive = 3.5f;
        public float shiftTime = 0.25f;
        public bool automatic = true;
        public float turboBoost = 0.6f;    // bar at full load, 0 = naturally aspirated
        public float surfaceGripFront = 1f; // set per step from the surfaces under the wheels
        public float surfaceGripRear = 1f;

        // --- inputs ---
        public float throttle;
        public float brake;
        public float handbrake;
        public float clutchInput;          // 1 = pedal pressed (disengaged)
        public bool autoClutch = true;
        public float steerInput;           // -1..1, positive = right
        public float steerTarget;
        public bool engineOn = true;
        public bool tractionControl;

        // --- state ---
        public float px, py, pz;
        public float heading;
        public float vx, vy, vz;
        public float yawRate;
        public float rearW;                // rear axle angular speed, rad/s
        public float frontW;
        public int gear = 1;               // -1 reverse, 0 neutral, 1..N
        public float rpm = 900f;
        public float shiftTimer;
        public bool revCut;
        public float load;
        public float engineTorqueNow;
        public float boost;
        public bool onGround = true;
        public float groundY;
        public float longAccel, sideAccel, yawAccel;
        public float frontSlipAngle, rearSlipAngle, rearSlipRatio;
        public float frontFz, rearFz;
        public float frontFy;
        private float m_reverseHold;
        private float m_loadFilter;
        private float m_prevBeta;

        public float speed => (float)Math.Sqrt(vx * vx + vz * vz + vy * vy);
        public float forwardX => (float)Math.Sin(heading);
        public float forwardZ => (float)Math.Cos(heading);
        public float wheelBase => cgToFront + cgToRear;
        public float yawInertia => mass * cgToFront * cgToRear * yawInertiaFactor;
        public int gearCount => gearRatios.Length;

        public float CurrentRatio()
        {
            if (gear > 0 && gear <= gearRatios.Length) return gearRatios[gear - 1] * finalDrive;
            if (gear < 0) return -reverseRatio * finalDrive;
            return 0f;
        }

        public float TorqueAt(float atRpm)
        {
            // rises from 55% at idle to the peak, flat for 1000 rpm, falls to 72% at the limiter
            float peakEnd = rpmAtMaxTorque + 1000f;
            if (atRpm <= idleRpm) return maxTorque * 0.55f;
            if (atRpm < rpmAtMaxTorque) return maxTorque * (0.55f + 0.45f * (atRpm - idleRpm) / (rpmAtMaxTorque - idleRpm));
            if (atRpm < peakEnd) return maxTorque;
            float t = Math.Min(1f, (atRpm - peakEnd) / Math.Max(1f, revLimiter - peakEnd));
            return maxTorque * (1f - 0.28f * t);
        }

        // rpm set from outside (a rev limiter): through a closed clutch the driven wheels turn with the engine
        public void SetRpm(float value)
        {
            rpm = value;
            float w = value * (float)(Math.PI / 30.0) / Math.Abs(CurrentRatio());
            if (!clutchOpen && Math.Abs(rearW) > w)
                rearW = Math.Sign(rearW) * w;
        }

        // the engine runs free of the wheels: a shift, neutral, the clutch pedal, the auto clutch under handbrake
        private bool clutchOpen => shiftTimer > 0f || gear == 0 || clutchInput > 0.5f || (autoClutch && handbrake > 0.1f);

        private float Pacejka(float slip)
        {
            return (float)Math.Sin(slipShape * Math.Atan(slipStiffness * slip));
        }

        public void Step(float dt)
        {
            const int sub = 10;
            float h = dt / sub;
            UpdateSteering(dt);
            UpdateGearbox(dt);
            for (int i = 0; i < sub; i++)
                SubStep(h);
            load = m_loadFilter;
        }

        private void UpdateSteering(float dt)
        {
            steerInput = Mathf.MoveTowards(steerInput, Mathf.Clamp(steerTarget, -1f, 1f), steerSpeed * dt);
        }

        private void UpdateGearbox(float dt)
        {
            if (shiftTimer > 0f) shiftTimer -= dt;
            if (!automatic) return;

            float fx = forwardX, fz = forwardZ;
            float u = vx * fx + vz * fz;

            // standing still: brake held engages reverse, throttle engages first
            if (Math.Abs(u) < 0.5f)
            {
                if (gear >= 0 && brake > 0.5f && throttle < 0.1f)
                {
                    m_reverseHold += dt;
                    if (m_reverseHold > 0.3f) { gear = -1; shiftTimer = shiftTime; m_reverseHold = 0f; }
                }
                else if (gear < 0 && throttle > 0.5f && brake < 0.1f)
                {
                    m_reverseHold += dt;
                    if (m_reverseHold > 0.3f) { gear = 1; shiftTimer = shiftTime; m_reverseHold = 0f; }
                }
                else m_reverseHold = 0f;
            }
            else m_reverseHold = 0f;

            if (gear <= 0 || shiftTimer > 0f) return;
            // shift on the speed over ground, not on a spinning wheel, so a held drift keeps its gear
            float groundRpm = Math.Abs(u) / wheelRadius * CurrentRatio() * (float)(30.0 / Math.PI);
            if (groundRpm > revLimiter * 0.93f && gear < gearRatios.Length)
            {
                gear++;
                shiftTimer = shiftTime;
            }
            else if (gear > 1 && rearSlipRatio < 0.3f)
            {
                float lowerRpm = groundRpm * gearRatios[gear - 2] / gearRatios[gear - 1];
                if (groundRpm < rpmAtMaxTorque * 0.6f && lowerRpm < revLimiter * 0.8f)
                {
                    gear--;
                    shiftTimer = shiftTime;
                }
            }
        }

        private void SubStep(float h)
        {
            float fx = forwardX, fz = forwardZ;   // body forward in world
            float rx = fz, rz = -fx;              // body right in world
            float u = vx * fx + vz * fz;          // forward speed
            float v = vx * rx + vz * rz;          // rightward speed
            float r = yawRate;

            // --- vertical: gravity and ground contact ---
            if (py > groundY + 0.02f || vy > 0.1f)
            {
                onGround = false;
                vy -= Gravity * h;
                py += vy * h;
                if (py <= groundY)
                {
                    py = groundY;
                    vy = 0f;
                    onGround = true;
                }
            }
            else
            {
                onGround = true;
                py = groundY;
                vy = 0f;
            }

            // --- loads with longitudinal transfer ---
            float weight = mass * Gravity;
            float transfer = mass * longAccel * cgHeight / wheelBase;
            frontFz = onGround ? Mathf.Clamp(weight * cgToRear / wheelBase - transfer, 0.15f * weight, 0.85f * weight) : 0f;
            rearFz = onGround ? weight - frontFz : 0f;

            // --- steering ---
            float delta = SteerAngle(u, v, h);
            float uf = u, vf = v + r * cgToFront;

            // --- front axle (free rolling, brakes) ---
            float sd = (float)Math.Sin(delta), cd = (float)Math.Cos(delta);
            float wl = uf * cd + vf * sd;    // along the wheel
            float wt = -uf * sd + vf * cd;   // across the wheel (right)
            float muF = frontGrip * surfaceGripFront * frontFz;
            float brakeF = gear < 0 && automatic ? throttle : brake;
            float fLong = -(float)Math.Tanh(wl / 0.3f) * Math.Min(brakeF * brakeForce * brakeBias, muF);
            float vrefF = Math.Max(Math.Abs(wl), 4f);
            float fLatMax = (float)Math.Sqrt(Math.Max(0f, muF * muF - fLong * fLong));
            float fLat = -fLatMax * Pacejka(Math.Abs(wt) / vrefF) * Math.Sign(wt);
            frontSlipAngle = (float)Math.Atan2(wt, Math.Max(Math.Abs(wl), 0.5f));
            frontW = wl / wheelRadius;
            // back to body frame
            float ffx = fLong * cd - fLat * sd;
            float ffy = fLong * sd + fLat * cd;
            frontFy = ffy;

            // --- drive line ---
            float ratio = CurrentRatio();
            float engineThrottle = gear < 0 && automatic ? brake : throttle;
            if (!engineOn) engineThrottle = 0f;
            float wheelRpm = Math.Abs(rearW * ratio) * (float)(30.0 / Math.PI);
            // clutch slip at launch keeps the engine above 2500 rpm under throttle
            float launchRpm = idleRpm + engineThrottle * 1600f;
            if (clutchOpen)
                rpm = Mathf.MoveTowards(rpm, Math.Max(idleRpm, idleRpm + engineThrottle * (revLimiter - idleRpm)), 9000f * h);
            else
                rpm = Math.Max(wheelRpm, launchRpm);
            if (rpm >= revLimiter) revCut = true;
            else if (rpm < revLimiter - revLimiterStep * 0.2f) revCut = false;
            float tq = revCut ? 0f : engineThrottle * TorqueAt(rpm) * (1f + 0.25f * boost);
            if (tractionControl && rearSlipRatio > 0.15f) tq *= 0.3f;
            engineTorqueNow = clutchOpen ? 0f : tq;
            boost = Mathf.MoveTowards(boost, turboBoost * engineThrottle * Math.Min(1f, rpm / rpmAtMaxTorque), 1.5f * h);
            m_loadFilter = Mathf.MoveTowards(m_loadFilter, engineThrottle, 8f * h);
            float driveTorque = clutchOpen ? 0f : tq * ratio;
            float jEff = wheelInertia + (clutchOpen ? 0f : engineInertia * ratio * ratio);

            // --- rear axle: combined slip; wheel speed stepped implicitly ---
            float ur = u, vr = v - r * cgToRear;
            float muR = rearGrip * surfaceGripRear * rearFz;
            float rearBrake = brake * (1f - brakeBias) * brakeForce * wheelRadius + handbrake * handbrakeTorque;
            if (gear < 0 && automatic) rearBrake = throttle * (1f - brakeBias) * brakeForce * wheelRadius + handbrake * handbrakeTorque;

            float w0 = rearW;
            float f0 = WheelAccel(w0, ur, vr, muR, driveTorque, jEff, out _, out _);
            const float eps = 0.01f;
            float f1 = WheelAccel(w0 + eps, ur, vr, muR, driveTorque, jEff, out _, out _);
            float dfdw = (f1 - f0) / eps;
            float denom = 1f - h * Math.Min(dfdw, 0f);
            float w1 = w0 + h * f0 / denom;
            // brakes: a friction torque that can stop the wheel but not reverse it
            float brakeDw = rearBrake / jEff * h;
            if (Math.Abs(w1) <= brakeDw) w1 = 0f;
            else w1 -= Math.Sign(w1) * brakeDw;
            rearW = w1;
            WheelAccel(rearW, ur, vr, muR, driveTorque, jEff, out float rfx, out float rfy);
            rearSlipAngle = (float)Math.Atan2(vr, Math.Max(Math.Abs(ur), 0.5f));
            rearSlipRatio = (rearW * wheelRadius - ur) / Math.Max(Math.Abs(ur), 1f);

            // --- body ---
            float spd = (float)Math.Sqrt(u * u + v * v);
            float drag = dragArea * spd * spd + (onGround ? rollResistance * weight * (float)Math.Tanh(spd / 0.5f) : 0f);
            float dragX = spd > 0.01f ? -drag * u / spd : 0f;
            float dragY = spd > 0.01f ? -drag * v / spd : 0f;
            float bodyX = ffx + rfx + dragX;
            float bodyY = ffy + rfy + dragY;
            float mz = cgToFront * ffy - cgToRear * rfy;
            if (!onGround) { bodyX = dragX; bodyY = dragY; mz = 0f; }

            float ax = (bodyX * fx + bodyY * rx) / mass;
            float az = (bodyX * fz + bodyY * rz) / mass;
            vx += ax * h;
            vz += az * h;
            yawAccel = mz / yawInertia;
            yawRate += yawAccel * h;
            if (onGround && spd < 0.3f && engineThrottle < 0.01f && Math.Abs(rearW * wheelRadius) < 0.3f)
            {
                // parked, the driven wheels still too: kill creeping from the tyre model's low speed limit
                vx *= 0.9f; vz *= 0.9f; yawRate *= 0.9f;
            }
            heading += yawRate * h;
            if (heading > Math.PI) heading -= (float)(2 * Math.PI);
            if (heading < -Math.PI) heading += (float)(2 * Math.PI);
            px += vx * h;
            pz += vz * h;
            longAccel = bodyX / mass;
            sideAccel = bodyY / mass;
        }

        // Plain steering turns the wheels by input*lock. The assist (the engine's steering help for pads and keys)
        // steers relative to the travel direction in grip, and once the body slides it counter-steers so that the body
        // slip angle follows the input (full input = driftAngleAtFullInput); lifting the input straightens the car.
        private float SteerAngle(float u, float v, float h)
        {
            float lockRad = maxSteerAngle * Mathf.Deg2Rad;
            float plain = steerInput * lockRad;
            if (steerAssist <= 0f || u < 1f)
            {
                m_prevBeta = 0f;
                return Mathf.Clamp(plain, -lockRad, lockRad);
            }
            float beta = (float)Math.Atan2(v, u);
            float betaRate = (beta - m_prevBeta) / h;
            m_prevBeta = beta;
            float slide = Mathf.Clamp((Math.Abs(beta) / Mathf.Deg2Rad - 8f) / 10f, 0f, 1f);
            float grip = beta + steerInput * assistAngle * Mathf.Deg2Rad;
            float target = -steerInput * driftAngleAtFullInput * Mathf.Deg2Rad;
            float hold = beta + assistGain * (beta - target) + assistDamping * betaRate;
            float assisted = grip + (hold - grip) * slide;
            return Mathf.Clamp(plain + (assisted - plain) * steerAssist, -lockRad, lockRad);
        }

        // angular acceleration of the rear axle at wheel speed w, and the tyre force it makes (body frame)
        private float WheelAccel(float w, float ur, float vr, float muR, float driveTorque, float jEff, out float fxOut, out float fyOut)
        {
            float sx = ur - w * wheelRadius;     // contact patch slip along the car
            float sy = vr;
            float s = (float)Math.Sqrt(sx * sx + sy * sy);
            float vref = Math.Max(Math.Max(Math.Abs(ur), Math.Abs(w * wheelRadius)), 4f);
            float f = s > 1e-4f ? muR * Pacejka(s / vref) : 0f;
            fxOut = s > 1e-4f ? -f * sx / s : 0f;
            fyOut = s > 1e-4f ? -f * sy / s : 0f;
            return (driveTorque - fxOut * wheelRadius) / jEff;
        }

        public float CalcTopSpeed()
        {
            // highest speed where drive force at the wheel still beats drag and rolling resistance
            float best = 0f;
            for (int g = 0; g < gearRatios.Length; g++)
            {
                float ratio = gearRatios[g] * finalDrive;
                for (float rr = idleRpm; rr <= revLimiter; rr += 50f)
                {
                    float spd = rr * (float)(Math.PI / 30.0) / ratio * wheelRadius;
                    float force = TorqueAt(rr) * ratio / wheelRadius;
                    float resist = dragArea * spd * spd + rollResistance * mass * Gravity;
                    if (force >= resist && spd > best) best = spd;
                }
            }
            return best;
        }

        public float CalcAccelTime(float v0, float v1)
        {
            // straight line run with perfect shifts, limited by rear grip
            float spd = Math.Max(0f, v0), t = 0f, h = 0.01f;
            float grip = rearGrip * mass * Gravity * cgToFront / wheelBase * 1.1f;
            while (spd < v1 && t < 60f)
            {
                float bestForce = 0f;
                for (int g = 0; g < gearRatios.Length; g++)
                {
                    float ratio = gearRatios[g] * finalDrive;
                    float rr = Math.Max(2500f, spd / wheelRadius * ratio * (float)(30.0 / Math.PI));
                    if (rr > revLimiter) continue;
                    bestForce = Math.Max(bestForce, TorqueAt(rr) * ratio / wheelRadius);
                }
                float force = Math.Min(bestForce, grip) - dragArea * spd * spd - rollResistance * mass * Gravity;
                if (force <= 0f) return 60f;
                spd += force / mass * h;
                t += h;
            }
            return t;
        }
    }
}
