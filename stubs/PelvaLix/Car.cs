// Stand-in for the car physics engine (PelvaLix/CarX): the physics car component (PelvaLix.Car) on a car's root object.
using UnityEngine;

namespace PelvaLix
{
    // Each FixedUpdate: raises Simulator.OnPreSimulationEvent (once per step), takes over poses and velocities other
    // code has set on the transform/Rigidbody, steps CarSimulation with the pedal/steer inputs, hands the pose to the
    // body (yaw only; the car stays level unless something tipped it over) and derives the per-wheel values.
    public class Car : MonoBehaviour
    {
        public const int maxNumberOfWheels = 4;

        // layers of car colliders (8 = cars, 29 = ghosts/network cars): never ground for a car
        public const int CarLayersMask = (1 << 8) | (1 << 29);

        private readonly CarSimulation m_sim = new CarSimulation();
        private readonly Wheel[] m_wheels = { new Wheel(), new Wheel(), new Wheel(), new Wheel() };
        private CarDesc m_desc = new CarDesc();
        private Rigidbody m_rigidbody;
        private Transform m_transform;

        private Vector3 m_expectedPosition;
        private Quaternion m_expectedRotation = Quaternion.identity;
        private Vector3 m_writtenVelocity;
        private Vector3 m_writtenAngularVelocity;
        private bool m_poseWritten;
        private bool m_upset;
        private float m_accelerate;
        private float m_brake;
        private float m_handbrake;
        private float m_clutch;
        private float m_prevRpm;

        public float viscoDiffCoef = 10f;
        public GearShiftType gearShifting = GearShiftType.Automatic;

        public bool autoClutch
        {
            get { return m_sim.autoClutch; }
            set { m_sim.autoClutch = value; }
        }

        // --- inputs ---
        public float accelerate
        {
            get { return m_accelerate; }
            set { m_accelerate = Mathf.Clamp01(value); }
        }

        public float brake
        {
            get { return m_brake; }
            set { m_brake = Mathf.Clamp01(value); }
        }

        public float handbrake
        {
            get { return m_handbrake; }
            set { m_handbrake = Mathf.Clamp01(value); }
        }

        // clutch pedal, 1 = pressed (engine disconnected)
        public float clutch
        {
            get { return m_clutch; }
            set { m_clutch = Mathf.Clamp01(value); }
        }

        public bool tractionControl
        {
            get { return m_sim.tractionControl; }
            set { m_sim.tractionControl = value; }
        }

        public bool isEngineWorks
        {
            get { return m_sim.engineOn; }
            set { m_sim.engineOn = value; }
        }

        // steering input -1 (left) .. 1 (right); with useSteerSpeed the wheel turns at the steering speed
        public void SetSteer(float value, bool useSteerSpeed = true)
        {
            m_sim.steerTarget = Mathf.Clamp(value, -1f, 1f);
            if (!useSteerSpeed)
                m_sim.steerInput = m_sim.steerTarget;
        }

        public float GetSteer()
        {
            return m_sim.steerInput;
        }

        // --- motion ---
        public Transform getTransform => m_transform != null ? m_transform : transform;

        public Rigidbody getRigidbody => m_rigidbody;

        public Vector3 velocity => new Vector3(m_sim.vx, m_sim.vy, m_sim.vz);

        public Vector3 angularVelocity => new Vector3(0f, m_sim.yawRate, 0f);

        public float speedMPS => m_sim.speed;

        public float speedKMH => m_sim.speed * 3.6f;

        public float speedMPH => m_sim.speed * 2.2369363f;

        // car frame accelerations, m/s^2 (x right, z forward) and yaw acceleration, rad/s^2
        public float longAccel => m_sim.longAccel;

        public float sideAccel => m_sim.sideAccel;

        public float angAccel => m_sim.yawAccel;

        // self-aligning moment on the steering, -1..1
        public float steerAlignMom
        {
            get
            {
                float capacity = Mathf.Max(1f, m_sim.frontFz * m_sim.frontGrip);
                return Mathf.Clamp(-m_sim.frontFy / capacity, -1f, 1f);
            }
        }

        // --- driveline ---
        public int gear
        {
            get { return m_sim.gear; }
            set
            {
                m_sim.gear = Mathf.Clamp(value, -1, m_sim.gearCount);
                m_sim.shiftTimer = m_sim.shiftTime;
            }
        }

        public float rpm
        {
            get { return m_sim.rpm; }
            set { m_sim.SetRpm(value); }
        }

        public GearType gearType => m_desc.transmission.gearType;

        public float load => m_sim.load;

        public bool isRevCut => m_sim.revCut;

        public float engineRevLimiter => m_sim.revLimiter;

        public float engineRevLimiterStep => m_sim.revLimiterStep;

        public float engineRPMAtMaxTorque => m_sim.rpmAtMaxTorque;

        public bool engineTurboCharged => m_sim.turboBoost > 0f;

        // current engine output, hp
        public float engineCurPower => m_sim.engineTorqueNow * m_sim.rpm * Mathf.PI / 30f / 745.7f;

        // fall rpm: how fast rpm is dropping (rpm/s); boost 0..1 of the maximum; blow-off volume 0..1
        public void GetEngineTurboParams(out float fallRpm, out float boost, out float blowOff)
        {
            fallRpm = Mathf.Max(0f, m_prevRpm - m_sim.rpm) / Mathf.Max(Time.fixedDeltaTime, 0.001f);
            boost = m_sim.turboBoost > 0f ? Mathf.Clamp01(m_sim.boost / m_sim.turboBoost) : 0f;
            blowOff = m_sim.throttle < 0.1f ? boost : 0f;
        }

        // engine torque at an rpm (Nm, full throttle, with full boost)
        public float CalcEngineTorque(float atRpm)
        {
            return atRpm > m_sim.revLimiter ? 0f : m_sim.TorqueAt(atRpm) * (1f + 0.25f * m_sim.turboBoost);
        }

        // max power (hp) and its rpm, max torque (Nm) and its rpm
        public void CalcMaxPowerMaxTorque(out float maxPower, out float rpmAtMaxPower, out float maxTorque, out float rpmAtMaxTorque)
        {
            maxPower = 0f;
            rpmAtMaxPower = 0f;
            maxTorque = 0f;
            rpmAtMaxTorque = 0f;
            for (float r = m_sim.idleRpm; r <= m_sim.revLimiter; r += 50f)
            {
                float torque = CalcEngineTorque(r);
                float power = torque * r * Mathf.PI / 30f / 745.7f;
                if (power > maxPower) { maxPower = power; rpmAtMaxPower = r; }
                if (torque > maxTorque) { maxTorque = torque; rpmAtMaxTorque = r; }
            }
        }

        public static float ConvertNMtoLbFt(float nm)
        {
            return nm * 0.7375621f;
        }

        // m/s
        public float CalcTopSpeed()
        {
            return m_sim.CalcTopSpeed();
        }

        // seconds from v0 to v1 (m/s)
        public float CalcAccelTime(float v0, float v1)
        {
            return m_sim.CalcAccelTime(v0, v1);
        }

        public void ResetTransmission()
        {
            m_sim.gear = 1;
            m_sim.shiftTimer = 0f;
            m_sim.rpm = m_sim.idleRpm;
            m_sim.revCut = false;
            m_sim.boost = 0f;
        }

        // --- setup ---
        // body box in car space (pivot at the ground under the centre of mass)
        public Bounds bodyBounds => m_desc.weight.bounds;

        public void GetCarDesc(ref CarDesc desc)
        {
            desc = m_desc.Copy();
        }

        public void SetDesc(CarDesc desc)
        {
            if (desc == null)
                return;
            m_desc = desc.Copy();
            var s = m_sim;
            s.mass = m_desc.weight.mass;
            s.cgToFront = m_desc.weight.cgToFront;
            s.cgToRear = m_desc.weight.cgToRear;
            s.cgHeight = m_desc.weight.cgHeight;
            s.maxTorque = m_desc.engine.maxTorque;
            s.rpmAtMaxTorque = m_desc.engine.rpmAtMaxTorque;
            s.idleRpm = m_desc.engine.idleRpm;
            s.revLimiter = m_desc.engine.revLimiter;
            s.revLimiterStep = m_desc.engine.revLimiterStep;
            s.engineInertia = m_desc.engine.inertia;
            s.turboBoost = m_desc.engine.turboBoost;
            s.gearRatios = (float[])m_desc.transmission.gearRatios.Clone();
            s.reverseRatio = m_desc.transmission.reverseRatio;
            s.finalDrive = m_desc.transmission.finalDrive;
            s.shiftTime = m_desc.transmission.shiftTime;
            s.wheelRadius = m_desc.chassis.wheelRadius;
            s.frontGrip = m_desc.chassis.frontGrip;
            s.rearGrip = m_desc.chassis.rearGrip;
            s.maxSteerAngle = m_desc.chassis.maxSteerAngle;
            s.brakeForce = m_desc.chassis.brakeForce;
            s.brakeBias = m_desc.chassis.brakeBias;
            s.handbrakeTorque = m_desc.chassis.handbrakeTorque;
            if (s.gear > s.gearCount)
                s.gear = s.gearCount;
            if (m_rigidbody != null)
                m_rigidbody.mass = s.mass;
        }

        public Wheel GetWheel(WheelIndex index)
        {
            return m_wheels[(int)index];
        }

        // --- lifetime ---
        private void Awake()
        {
            m_transform = transform;
            m_rigidbody = GetComponent<Rigidbody>();
            if (m_rigidbody == null)
                m_rigidbody = gameObject.AddComponent<Rigidbody>();
            // A dynamic body, so that walls, props and other cars report contacts; the car computes its own motion.
            m_rigidbody.mass = m_sim.mass;
            m_rigidbody.isKinematic = false;
            m_rigidbody.useGravity = false;
            m_rigidbody.drag = 0f;
            m_rigidbody.angularDrag = 0f;
            m_rigidbody.maxAngularVelocity = 100f;
            TakePose(force: true);
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (dt <= 0f)
                return;

            Simulator.instance.BeforeCarStep();
            TakePose(force: false);
            ApplySimulatorParams();

            var s = m_sim;
            s.throttle = m_accelerate;
            s.brake = m_brake;
            s.handbrake = m_handbrake;
            s.clutchInput = m_clutch;
            s.automatic = gearShifting == GearShiftType.Automatic;
            m_prevRpm = s.rpm;

            Vector3 up = m_transform.up;
            m_upset = up.y < 0.5f;
            s.groundY = GroundHeight(new Vector3(s.px, s.py, s.pz));
            UpdateSurfaceGrip();

            if (m_upset)
            {
                // on its side or roof: no tyre contact, the body scrubs to a halt on the ground
                s.vy -= CarSimulation.Gravity * dt;
                s.py += s.vy * dt;
                if (s.py <= s.groundY)
                {
                    s.py = s.groundY;
                    s.vy = 0f;
                    float k = Mathf.Clamp01(1f - 3f * dt);
                    s.vx *= k;
                    s.vz *= k;
                    s.yawRate *= k;
                }
                s.px += s.vx * dt;
                s.pz += s.vz * dt;
                s.onGround = false;
            }
            else
            {
                s.Step(dt);
            }

            WritePose();
            UpdateWheels();
        }

        // Adopt what other code set on the transform/body since the last step (spawns, teleports, network syncs).
        private void TakePose(bool force)
        {
            var s = m_sim;
            bool fresh = force || !m_poseWritten;
            Vector3 pos = m_transform.position;
            if (fresh || (pos - m_expectedPosition).sqrMagnitude > 1e-6f)
            {
                s.px = pos.x;
                s.py = pos.y;
                s.pz = pos.z;
            }
            Quaternion rot = m_transform.rotation;
            if (fresh || Quaternion.Angle(rot, m_expectedRotation) > 0.05f)
            {
                float yaw = rot.eulerAngles.y;
                if (yaw > 180f) yaw -= 360f;
                s.heading = yaw * Mathf.Deg2Rad;
            }
            if (m_rigidbody != null)
            {
                Vector3 vel = m_rigidbody.velocity;
                if (fresh || (vel - m_writtenVelocity).sqrMagnitude > 1e-6f)
                {
                    s.vx = vel.x;
                    s.vy = vel.y;
                    s.vz = vel.z;
                }
                Vector3 ang = m_rigidbody.angularVelocity;
                if (fresh || (ang - m_writtenAngularVelocity).sqrMagnitude > 1e-6f)
                    s.yawRate = ang.y;
            }
        }

        // The exact pose goes on the transform; the body keeps the velocity for readers and contact reports but is
        // put to sleep, so the engine's physics step does not move it a second time.
        private void WritePose()
        {
            var s = m_sim;
            m_expectedPosition = new Vector3(s.px, s.py, s.pz);
            m_writtenVelocity = velocity;
            m_writtenAngularVelocity = m_upset ? Vector3.zero : angularVelocity;
            m_transform.position = m_expectedPosition;
            if (!m_upset)
                m_transform.rotation = Quaternion.Euler(0f, s.heading * Mathf.Rad2Deg, 0f);
            m_expectedRotation = m_transform.rotation;
            if (m_rigidbody != null)
            {
                m_rigidbody.velocity = m_writtenVelocity;
                m_rigidbody.angularVelocity = m_writtenAngularVelocity;
                m_rigidbody.Sleep();
            }
            m_poseWritten = true;
        }

        private void ApplySimulatorParams()
        {
            var s = m_sim;
            bool assistOn = Simulator.GetParamInt(ParamInt.SteeringAssist, 1) != 0;
            s.steerAssist = assistOn ? Mathf.Clamp01(Simulator.GetParamFloat(ParamFloat.SteerAssist, 1f)) : 0f;
            s.steerSpeed = Simulator.GetParamFloat(ParamFloat.SteerSpeed, 4f);
            s.assistAngle = Simulator.GetParamFloat(ParamFloat.SteerAssistAngle, 26f);
            s.driftAngleAtFullInput = Simulator.GetParamFloat(ParamFloat.SteerAssistDriftAngle, 55f);
            s.assistGain = Simulator.GetParamFloat(ParamFloat.SteerAssistGain, 1f);
        }

        private float GroundHeight(Vector3 pos)
        {
            // look down from half a metre above the car: anything higher is a wall, not ground
            RaycastHit hit;
            if (Physics.Raycast(pos + Vector3.up * 0.5f, Vector3.down, out hit, 100f, ~CarLayersMask, QueryTriggerInteraction.Ignore))
                return hit.point.y;
            return 0f;
        }

        private Vector3 WheelLocalPosition(int i)
        {
            float x = (i % 2 == 0) ? -0.78f : 0.78f;
            float z = i < 2 ? m_sim.cgToFront : -m_sim.cgToRear;
            return new Vector3(x, m_sim.wheelRadius, z);
        }

        private void UpdateSurfaceGrip()
        {
            float front = 0f, rear = 0f;
            for (int i = 0; i < maxNumberOfWheels; i++)
            {
                Vector3 world = m_transform.TransformPoint(WheelLocalPosition(i));
                int surface = CarXSurfaceManager.SurfaceAt(world);
                m_wheels[i].m_surface = surface;
                float grip = CarXSurfaceManager.Get(surface).grip;
                if (i < 2) front += grip * 0.5f; else rear += grip * 0.5f;
            }
            m_sim.surfaceGripFront = front;
            m_sim.surfaceGripRear = rear;
        }

        private void UpdateWheels()
        {
            var s = m_sim;
            bool contact = s.onGround && !m_upset;
            float r = s.wheelRadius;
            float u = s.vx * s.forwardX + s.vz * s.forwardZ;
            for (int i = 0; i < maxNumberOfWheels; i++)
            {
                var wheel = m_wheels[i];
                wheel.m_contact = contact;
                bool front = i < 2;
                if (front)
                {
                    wheel.w = s.frontW;
                    wheel.w0 = s.frontW;
                    wheel.sr = 0f;
                    wheel.sa = s.frontSlipAngle;
                    wheel.vertForce = new Vector3(0f, contact ? s.frontFz * 0.5f : 0f, 0f);
                }
                else
                {
                    wheel.w = s.rearW;
                    wheel.w0 = u / r;
                    wheel.sr = s.rearSlipRatio;
                    wheel.sa = s.rearSlipAngle;
                    wheel.vertForce = new Vector3(0f, contact ? s.rearFz * 0.5f : 0f, 0f);
                }
                bool slow = s.speed < 1f && Mathf.Abs(wheel.w * r) < 1f;
                wheel.srVol = contact && !slow ? Mathf.Min(5f, Mathf.Abs(wheel.sr) * 2f) : 0f;
                wheel.saVol = contact && !slow ? Mathf.Abs(wheel.sa) * Mathf.Rad2Deg / 6f : 0f;
            }
        }
    }
}
