/*
 * Keeps a fixed-capacity ring buffer of timestamped car-state frames for one network player and
 * samples it at any model time. AddData stores frames in arrival order. GetDataFrame either blends
 * the two stored frames on each side of the requested time or, when that time is past the newest
 * frame, extrapolates from the newest frame using the host player's car. lastExtrapolated records
 * which of the two paths the latest sample took.
 */
using UnityEngine;

namespace SyncMultiplayer
{
    public struct PosDataFrame
    {
        public float modelTime;

        public byte posGeneration;

        public DataFrameFlags flags;
        public float accelerate;
        public float brake;
        public byte gear;
        public bool flares;
        public float handbrake;
        public float steer;

        public Vector3 position;
        public Quaternion rotation;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        /// <summary>
        /// Returns true when any bit of flag is also set in flags, so a combined mask matches on a
        /// single shared bit.
        /// </summary>
        public bool IsFlaged(DataFrameFlags flag) => (this.flags & flag) > 0;
    }

    public class NetGameCircularInterpolator
    {
        private PosDataFrame[] m_data;
        /// <summary>
        /// m_current indexes the newest frame. It starts at -1 so that the first AddData increment
        /// lands on slot 0.
        /// </summary>
        private int m_current = -1;
        private int m_count;
        private NetworkPlayer m_host;

        public bool lastExtrapolated { get; private set; }

        public NetGameCircularInterpolator(NetworkPlayer host, int capacity)
        {
            m_host = host;
            m_data = new PosDataFrame[capacity];
        }
        public void MarkLastWithFlags(DataFrameFlags flags)
        {
            if (m_count == 0)
                return;
            m_data[m_current].flags |= flags;
        }
        public PosDataFrame GetLast()
        {
            if (m_count == 0)
                return new PosDataFrame();
            return m_data[m_current];
        }

        /// <summary>
        /// Advances m_current with wrap-around and, once m_count reaches capacity, overwrites the
        /// oldest slot. GetDataFrame searches backwards by time, so it relies on frames being added
        /// in increasing modelTime.
        /// </summary>
        public void AddData(ref PosDataFrame dataFrame)
        {
            m_current++;
            if (m_count < m_data.Length)
                m_count++;

            if (m_current >= m_data.Length)
                m_current = 0;
            m_data[m_current] = dataFrame;
        }

        public PosDataFrame GetDataFrame(float modelTime)
        {
            lastExtrapolated = false;
            if (m_count == 0)
                return new PosDataFrame();

            // A request newer than the newest stored frame is extrapolated rather than clamped to
            // that frame.
            if (modelTime > m_data[m_current].modelTime)
            {
                lastExtrapolated = true;
                return ExtrapolateLast(modelTime);
            }

            // Walks backwards from the newest frame until it finds a frame older than modelTime;
            // that frame and the next one in the ring bracket the request. For example, with
            // capacity 4, m_current 1 and m_count 4, i=1 checks slot 0, i=2 checks 4-1=3 and i=3
            // checks slot 2. If no stored frame is older, the oldest frame examined is returned
            // unchanged.
            int last = m_current;
            for (int i = 1; i < m_count; i++)
            {
                last = m_current - i;
                if (last < 0)
                    last = m_data.Length + last;

                if (m_data[last].modelTime < modelTime)
                {
                    return Interpolate(
                        modelTime,
                        ref m_data[last],
                        ref m_data[(last + 1) % m_data.Length]
                    );
                }
            }
            return m_data[last % m_data.Length];
        }

        private PosDataFrame ExtrapolateLast(float modelTime)
        {
            PosDataFrame lastData = m_data[m_current];

            // The position advance comes from the car's CalcPrediction over timeDiff. Without a
            // car the position stays at the last frame's value.
            float timeDiff = modelTime - lastData.modelTime;

            PosDataFrame current = new PosDataFrame();
            current.modelTime = modelTime;
            current.posGeneration = lastData.posGeneration;
            current.flags = lastData.flags;
            current.accelerate = lastData.accelerate;
            current.gear = lastData.gear;
            current.brake = lastData.brake;
            current.handbrake = lastData.handbrake;
            current.flares = lastData.flares;
            current.steer = lastData.steer;
            current.velocity = lastData.velocity;
            current.angularVelocity = lastData.angularVelocity;
            Vector3 positionAddition = Vector3.zero;
            RaceCar car = m_host.userCar;
            if (car != null)
                car.CalcPrediction(lastData.velocity, timeDiff, out positionAddition);
            current.position = lastData.position + positionAddition;
            // The yaw rate is averaged between the stored rate and that rate advanced by the car's
            // angAccel over timeDiff; the x and z rates are used as they are. Example: y=1 rad/s,
            // angAccel=2 and timeDiff=0.5 give an advanced rate of 2 and an average of 1.5, so the
            // yaw step is 1.5*57.3*0.5, about 43 degrees.
            float additiveYspeed = car != null ? lastData.angularVelocity.y + car.carX.angAccel * timeDiff : lastData.angularVelocity.y;
            Vector3 rotAddition = new Vector3(lastData.angularVelocity.x, (lastData.angularVelocity.y + additiveYspeed) * 0.5f, lastData.angularVelocity.z) * Mathf.Rad2Deg * timeDiff;
            current.rotation = lastData.rotation * Quaternion.Euler(rotAddition);
            return current;
        }

        private PosDataFrame Interpolate(float modelTime, ref PosDataFrame left, ref PosDataFrame right)
        {
            // Clamping keeps factor within 0..1. Gear and flares switch at the midpoint, and flags
            // and posGeneration are taken from the left frame. Example: left at 1.0, right at 1.2
            // and modelTime 1.15 give factor 0.75, so right's gear is used.
            modelTime = Mathf.Clamp(modelTime, left.modelTime, right.modelTime);
            float factor = (modelTime - left.modelTime) / (right.modelTime - left.modelTime);

            PosDataFrame current = new PosDataFrame();
            current.modelTime = modelTime;
            current.posGeneration = left.posGeneration;
            current.flags = left.flags;
            current.accelerate = Mathf.Lerp(left.accelerate, right.accelerate, factor);
            current.gear = factor < 0.5 ? left.gear : right.gear;
            current.brake = Mathf.Lerp(left.brake, right.brake, factor);
            current.handbrake = Mathf.Lerp(left.handbrake, right.handbrake, factor);
            current.flares = factor < 0.5 ? left.flares : right.flares;
            current.steer = Mathf.Lerp(left.steer, right.steer, factor);
            current.velocity = Vector3.Lerp(left.velocity, right.velocity, factor);
            current.angularVelocity = Vector3.Lerp(left.angularVelocity, right.angularVelocity, factor);
            current.position = Vector3.Lerp(left.position, right.position, factor);
            current.rotation = Quaternion.Lerp(left.rotation, right.rotation, factor);
            return current;
        }
    }
}
