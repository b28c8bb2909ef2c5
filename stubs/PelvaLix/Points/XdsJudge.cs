// Stand-in for the native XDS judging library (PelvaLix.Points): the judge behind the NativeAPI handles.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelvaLix.Points
{
    // Gates are lines between a left and a right point; gate i opens sector i+1 (1-based), the last gate ends the run.
    // The car's front point crossing the next gate in the track direction advances the sector. While in a scoring
    // sector the drift is graded 0-100 each step from its angle and speed (and, in tandem, its match with the
    // leader's angle), times the points factor; mid_score is the time average over the sector.
    internal sealed class XdsJudge
    {
        public static class State
        {
            public const int TransferToRight = 0;
            public const int TransferToLeft = 1;
            public const int DriftLeft = 2;
            public const int DriftRight = 3;
            public const int NoDrift = 4;
            public const int Waiting = 9;       // before the initiation gate or after the last one
            public const int Blank = 10;
            public const int Initiating = 11;
        }

        public const int ShowInitiationFailed = 20;
        public const float DriftAngle = 15f;         // |angle| counted as drifting
        public const float SideAngle = 20f;          // |angle| that commits a side (side changes, initiation)
        public const float NoDriftGrace = 1.0f;      // s below DriftAngle before "no drift"
        public const float InitiationTimeout = 1.5f; // s after the initiation gate to get the car sideways
        public const float TargetAngle = 40f;

        private struct Gate
        {
            public Vector2 left;
            public Vector2 right;
            public bool isBlank;
            public bool written;
        }

        public NativeAPI.RaceXDS_LogCallback log;
        public sRaceXDS_Output output;

        private Vector3 m_right = Vector3.right;
        private Vector3 m_front = Vector3.forward;
        private Vector2 m_spawn;
        private Vector2 m_spawnDir;
        private bool m_hasSpawn;

        private readonly List<Gate> m_gates = new List<Gate>();
        private sRaceXDS_DriftSector[] m_sectors = new sRaceXDS_DriftSector[0];
        private float[] m_scoreIntegral = new float[0];

        private float m_speed;
        private float m_angle;
        private float m_pointsFactor = 1f;
        private Vector2 m_frontPoint;
        private Vector2 m_prevFrontPoint;
        private bool m_hasFront;
        private bool m_hasPrevFront;
        private bool m_hasLeader;
        private float m_leaderAngle;

        private int m_side;                 // last committed side: +1 left, -1 right, 0 none
        private float m_noDriftTimer;
        private bool m_initiated;
        private float m_initTimer;
        private float m_initMaxSpeed;
        private float m_transferTimer;
        private float m_prevAbsAngle;

        public void Reset()
        {
            m_gates.Clear();
            m_sectors = new sRaceXDS_DriftSector[0];
            m_scoreIntegral = new float[0];
            output = default;
            m_hasSpawn = false;
            m_hasFront = false;
            m_hasPrevFront = false;
            m_hasLeader = false;
            m_side = 0;
            m_noDriftTimer = 0f;
            m_initiated = false;
            m_initTimer = 0f;
            m_initMaxSpeed = 0f;
            m_transferTimer = 0f;
            m_pointsFactor = 1f;
            output.drift_state = State.Waiting;
            output.drift_cur_sector_blank = true;
        }

        public void SetCoordSys(Vector3 right, Vector3 front)
        {
            m_right = right;
            m_front = front;
        }

        public void SetSpawnPoint(Vector3 position, Vector3 front)
        {
            m_spawn = Flat(position);
            m_spawnDir = FlatDir(front);
            m_hasSpawn = true;
        }

        public void WriteDriftSector(int index, Vector3 left, Vector3 right, bool isBlank, float maxScores)
        {
            if (index < 0)
                return;
            while (m_gates.Count <= index)
                m_gates.Add(new Gate());
            m_gates[index] = new Gate
            {
                left = Flat(left),
                right = Flat(right),
                isBlank = isBlank,
                written = true
            };
            if (m_sectors.Length < m_gates.Count)
            {
                Array.Resize(ref m_sectors, m_gates.Count);
                Array.Resize(ref m_scoreIntegral, m_gates.Count);
            }
            m_sectors[index].isblank = isBlank;
            m_sectors[index].max_scores = maxScores;
            output.num_drift_sectors = m_gates.Count;
        }

        public void SetCarParams(float speedKmh, float signedAngle, float pointsFactor, Vector3 frontPoint)
        {
            m_speed = speedKmh;
            m_angle = signedAngle;
            m_pointsFactor = pointsFactor;
            m_frontPoint = Flat(frontPoint);
            m_hasFront = true;
        }

        public void SetLeaderParams(float signedAngle)
        {
            m_leaderAngle = signedAngle;
            m_hasLeader = true;
        }

        public sRaceXDS_DriftSector GetSector(int index)
        {
            if (index < 0 || index >= m_sectors.Length)
                return default;
            return m_sectors[index];
        }

        public void Update(float dt)
        {
            output.num_drift_sectors = m_gates.Count;
            if (!m_hasFront)
                return;

            if (m_hasPrevFront && output.drift_cur_sector < m_gates.Count)
            {
                int next = output.drift_cur_sector;
                if (Crosses(next, m_prevFrontPoint, m_frontPoint))
                    EnterSector(next + 1);
            }
            m_prevFrontPoint = m_frontPoint;
            m_hasPrevFront = true;

            int cur = output.drift_cur_sector;
            bool inRun = cur >= 1 && cur < m_gates.Count;
            int sector = cur - 1;
            float absAngle = Mathf.Abs(m_angle);

            if (!inRun || dt <= 0f)
            {
                output.drift_state = State.Waiting;
                output.drift_cur_sector_blank = true;
                output.driftang_tar = 0f;
                output.drift_cur_scores = inRun ? output.drift_cur_scores : 0f;
                m_prevAbsAngle = absAngle;
                return;
            }

            bool blank = m_gates[sector].isBlank;
            output.drift_cur_sector_blank = blank;
            m_sectors[sector].total_time += dt;

            UpdateInitiation(dt, absAngle);
            UpdateSides(sector, dt, absAngle);

            bool drifting = absAngle >= DriftAngle && m_speed >= 20f;
            m_noDriftTimer = drifting ? 0f : m_noDriftTimer + dt;

            float quality = blank ? 0f : Quality(absAngle);
            output.drift_cur_scores = Mathf.Lerp(output.drift_cur_scores, quality, Mathf.Clamp01(dt * 10f));
            if (!blank)
            {
                m_scoreIntegral[sector] += quality * dt;
                m_sectors[sector].mid_score = m_scoreIntegral[sector] / Mathf.Max(m_sectors[sector].total_time, 1e-4f);
            }

            output.driftang_tar = blank ? 0f : (m_hasLeader ? Mathf.Abs(m_leaderAngle) : TargetAngle);

            float correction = dt > 0f ? (m_prevAbsAngle - absAngle) / dt : 0f;
            output.correction_factor = Mathf.Lerp(output.correction_factor,
                drifting ? Mathf.Clamp01((correction - 60f) / 120f) : 0f, Mathf.Clamp01(dt * 8f));
            m_prevAbsAngle = absAngle;

            output.drift_state = DriftStateNow(blank, drifting);
        }

        private int DriftStateNow(bool blank, bool drifting)
        {
            if (blank)
                return State.Blank;
            if (drifting)
                return m_angle > 0f ? State.DriftLeft : State.DriftRight;
            if (!m_initiated && output.drift_show_info != ShowInitiationFailed)
                return State.Initiating;
            if (m_noDriftTimer > NoDriftGrace)
                return State.NoDrift;
            if (m_side > 0)
                return State.TransferToRight;
            if (m_side < 0)
                return State.TransferToLeft;
            return State.Initiating;
        }

        private float Quality(float absAngle)
        {
            float angleQ;
            if (absAngle < 10f) angleQ = 0f;
            else if (absAngle < 40f) angleQ = (absAngle - 10f) / 30f;
            else if (absAngle <= 70f) angleQ = 1f;
            else angleQ = Mathf.Clamp01(1f - (absAngle - 70f) / 40f);

            float speedQ = Mathf.Clamp01((m_speed - 30f) / 50f);
            float q = angleQ * (0.4f + 0.6f * speedQ);
            if (m_hasLeader)
                q *= 0.5f + 0.5f * SyncFactor();
            return Mathf.Clamp(100f * q * m_pointsFactor, 0f, 100f);
        }

        // tandem: how well the chaser's angle matches the leader's (same side, similar size)
        private float SyncFactor()
        {
            if (!m_hasLeader)
                return 0f;
            if (Mathf.Abs(m_leaderAngle) > DriftAngle && Mathf.Sign(m_leaderAngle) != Mathf.Sign(m_angle))
                return 0f;
            return Mathf.Clamp01(1f - Mathf.Abs(Mathf.Abs(m_angle) - Mathf.Abs(m_leaderAngle)) / 40f);
        }

        private void UpdateInitiation(float dt, float absAngle)
        {
            if (m_initiated)
                return;
            m_initTimer += dt;
            m_initMaxSpeed = Mathf.Max(m_initMaxSpeed, m_speed);
            if (absAngle >= SideAngle)
            {
                m_initiated = true;
                output.drift_init_time = Mathf.Max(m_initTimer, 0.01f);
                output.drift_init_max_spd = m_initMaxSpeed;
                output.last_init_syncfactor = SyncFactor();
            }
            else if (m_initTimer > InitiationTimeout)
            {
                output.drift_show_info = ShowInitiationFailed;
            }
        }

        private void UpdateSides(int sector, float dt, float absAngle)
        {
            if (absAngle >= SideAngle)
            {
                int side = m_angle > 0f ? 1 : -1;
                if (m_side != 0 && side != m_side)
                {
                    m_sectors[sector].sideChangeCount++;
                    output.drift_transfer_time_last = m_transferTimer;
                    output.last_transfer_syncfactor = SyncFactor();
                    Log("side change in sector " + (sector + 1) + " after " + m_transferTimer.ToString("0.00") + " s");
                }
                m_side = side;
                    m_transferTimer = 0f;
            }
            else if (m_side != 0)
            {
                m_transferTimer += dt;
            }
        }

        private void EnterSector(int newSector)
        {
            output.drift_cur_sector = newSector;
            if (newSector == 1)
            {
                m_initTimer = 0f;
                m_initMaxSpeed = m_speed;
            }
            Log(newSector < m_gates.Count ? "entered sector " + newSector : "finished");
        }

        private bool Crosses(int gateIndex, Vector2 from, Vector2 to)
        {
            if (gateIndex < 0 || gateIndex >= m_gates.Count || !m_gates[gateIndex].written)
                return false;
            var gate = m_gates[gateIndex];
            Vector2 along = gate.right - gate.left;
            float len = along.magnitude;
            if (len < 1e-3f)
                return false;
            Vector2 dir = along / len;
            // half a metre of tolerance past each end of the gate line
            Vector2 a = gate.left - dir * 0.5f;
            Vector2 b = gate.right + dir * 0.5f;
            if (!SegmentsIntersect(from, to, a, b))
                return false;
            Vector2 forward = TrackDirection(gateIndex);
            return forward == Vector2.zero || Vector2.Dot(to - from, forward) > 0f;
        }

        private Vector2 TrackDirection(int gateIndex)
        {
            Vector2 mid = (m_gates[gateIndex].left + m_gates[gateIndex].right) * 0.5f;
            Vector2 d;
            if (gateIndex > 0 && m_gates[gateIndex - 1].written)
                d = mid - (m_gates[gateIndex - 1].left + m_gates[gateIndex - 1].right) * 0.5f;
            else if (m_hasSpawn && (mid - m_spawn).sqrMagnitude > 1f)
                d = mid - m_spawn;
            else if (m_hasSpawn)
                d = m_spawnDir;
            else
                return Vector2.zero;
            return d.sqrMagnitude > 1e-6f ? d.normalized : Vector2.zero;
        }

        private static bool SegmentsIntersect(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2)
        {
            float d1 = Cross(q2 - q1, p1 - q1);
            float d2 = Cross(q2 - q1, p2 - q1);
            float d3 = Cross(p2 - p1, q1 - p1);
            float d4 = Cross(p2 - p1, q2 - p1);
            return ((d1 > 0f && d2 <= 0f) || (d1 < 0f && d2 >= 0f) || (d1 == 0f && d2 != 0f))
                && ((d3 > 0f && d4 < 0f) || (d3 < 0f && d4 > 0f) || d3 == 0f || d4 == 0f);
        }

        private static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        private Vector2 Flat(Vector3 p) => new Vector2(Vector3.Dot(p, m_right), Vector3.Dot(p, m_front));

        private Vector2 FlatDir(Vector3 d)
        {
            var v = new Vector2(Vector3.Dot(d, m_right), Vector3.Dot(d, m_front));
            return v.sqrMagnitude > 1e-8f ? v.normalized : Vector2.zero;
        }

        private void Log(string text)
        {
            log?.Invoke(text);
        }
    }
}
