/*
 * Scores drifting for a RaceCar component. Each physics step it checks whether drifting is
 * allowed, measures the angle between the car's facing and its velocity, and moves a three-state
 * machine through No, Drift and Change. Once a drift has lasted past a start delay, points accrue
 * from angle, speed and a combo multiplier. The multiplier rises as points fill a per-level target
 * and decays when the earning rate drops below a threshold. Achievement objects, built in Awake
 * and subscribed in OnEnable, report bonus rewards that become extra points. Whenever the state
 * sits at No, pending points and experience are paid out as stats and game events, then cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using PelvaLix.Gameplay.ClippingZone;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class DriftController : MonoBehaviour, IDriftControllerEvents
{
    public enum DriftSide { No, Left, Right }
    public enum DriftState { No, Drift, Change }
    public enum MovementType { No, Forward, Fail, Backward }
    public enum EDriftQuality { Min, Secondary1, Secondary2, Max }

    private ObscuredBool m_drift = new ObscuredBool(false);

    private DriftControllerStats m_drStats;
    private RaceCar m_car;
    private PelvaLix.Car m_carX;
    private CheckpointManager m_checkpointManager;

    private List<BaseDriftAchievement> m_achievementList = new List<BaseDriftAchievement>();

    private bool m_allowDriftOnOutsideTrack;

    private bool m_allowRepeatDrift;
    /// <summary>
    /// True means the next CheckAllowedDrift call captures a fresh drift zone (start position and
    /// track length) before testing the car against it.
    /// </summary>
    private bool m_firstDriftZoneChecked = true;

    private bool m_considerWrongWay;

    public bool allowRepeatDrift
    {
        get
        {
            return m_allowRepeatDrift;
        }

        set
        {
            m_allowRepeatDrift = value;
            // Setting the flag rearms zone capture even when the value is unchanged. Configure
            // writes the field directly and does not rearm it.
            m_firstDriftZoneChecked = true;

        }
    }

    public MovementType TypeMovement { get { return m_movementType; } }
    public float signAngle
    {
        get { return m_signAngle.Get(); }
    }
    public RaceCar raceCar
    {
        get { return m_car; }
    }

    public bool isDrift
    {
        get { return m_drift; }
    }
    public float tandemMultiplier
    {
        get { return m_tandemMultiplier.Get(); }
    }
    public float comboMultipiler
    {
        get { return m_comboMultipiler.Get(); }
    }
    public float comboReadyProgress
    {
        get { return m_comboReadyProgress.Get(); }
    }
    public int pointsAndExtraPoints
    {
        // Base points plus achievement points, floored together. For example, 12.7 + 3.6 = 16.3
        // gives 16.
        get { return Mathf.FloorToInt(m_driftPoints.Get() + m_extraDriftPoints.Get()); }
    }
    public float pointsEarnSpeed
    {
        get { return m_pointsEarnSpeed.Get(); }
    }
    public EDriftQuality driftQuality { get; private set; }
    public DriftSide driftSide { get; private set; }

    public float driftAngle
    {
        get { return m_driftAngle.Get(); }
    }
    public float driftSpeed
    {
        get { return m_speed.Get(); }
    }

    public DriftState driftState
    {
        get
        {
            return m_driftState;
        }

        private set
        {
            m_driftState = value;
            // Runs on every assignment, even of the same state, so each entry into Drift samples
            // driftSide again.
            DriftStateChanged(m_driftState); 
        }
    }

    public Queue<ClippingZoneInfo> queueClippingZones { get; private set; }
    public Queue<ClippingPointInfo> queueClippingPoints { get; private set; }
    public Queue<ClippingPointInfo> queueCustomClippingPoints { get; private set; }
    public event Action<float> multiplierIncEvent;
    public event Action<float> comboPenaltyEvent;
    public event Action driftFailedEvent;
    public event Action<int> earnedPointsEvent;

    /// <summary>
    /// Bounds of the km/h range over which CalcMinDriftAngle blends the minimum drift angle.
    /// </summary>
    const float SPEED_RANGE_MIN = 30f;
    const float SPEED_RANGE_MAX = 120f;

    /// <summary>
    /// ANG_RANGE_MIN applies at low speed and ANG_RANGE_MAX at high speed, so the "min" is the
    /// larger angle. AnalizeDriftState also uses them as an angle floor, a speed offset and a
    /// tandem gap band.
    /// </summary>
    const float ANG_RANGE_MIN = 20f;
    const float ANG_RANGE_MAX = 10f;

    const float START_SPEED_LIMIT = 30f;

    /// <summary>
    /// Slack, in the checkpoint manager's forward-distance units, around the captured drift zone.
    /// </summary>
    const float DISTANCE_TOLERANCE = 2f;

    private void Awake()
    {
        queueClippingZones = new Queue<ClippingZoneInfo>();
        queueClippingPoints = new Queue<ClippingPointInfo>();
        queueCustomClippingPoints = new Queue<ClippingPointInfo>();
        m_drStats = ScriptableSingleton<DriftControllerStats>.instance;
        if (m_drStats == null)
        {
            Debug.LogError("Couldn't find driftcontroller configs");
        }

        m_car = GetComponent<RaceCar>();
        if (m_car)
        {
            // Gives the car a back-reference to this controller. m_carX supplies speed, velocity
            // and transform for the angle maths.
            m_car.attachedDriftController = this;
            m_carX = m_car.carX;
        }

        // Collects drift score deltas from scoring and achievements. OnDisable flushes them with
        // SendCurrentToStat.
        m_driftScoreStatUpdater = new StatsCachedUpdater(StatsManager.EStats.DriftScore, 5000);

        // List order sets the order of update, reset and subscription. Entries marked
        // DeacivateInTandems are skipped by UpdateAchievements while a tandem leader is set.
        m_achievementList.Add(new DriftFailedAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.None)));
		m_achievementList.Add(new DriftSpeedAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.Speed)));
        m_achievementList.Add(new DriftChangeAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.SideChange)).DeacivateInTandems());
        m_achievementList.Add(new DriftAngleAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.Angle)).DeacivateInTandems());
        m_achievementList.Add(new DriftAccuracyAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.Accuracy)));
        m_achievementList.Add(new DriftQualityAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.Quality)));
        m_achievementList.Add(new DriftJumpAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.Jump)).DeacivateInTandems());
        m_achievementList.Add(new DriftBackwardAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.Backward)).DeacivateInTandems());
        m_achievementList.Add(new DriftClippingZoneAchievement(this,m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.ClippingZone)));
        m_achievementList.Add(new DriftClippingPointAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.ClippingPoint)));

        m_achievementList.Add(new CustomEventAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.CustomForEvent)));
    }

    private void OnEnable()
    {
        // Clearing m_start means Configure must run again after every enable before any updates do
        // work.
        m_start = false;
        m_drift = false;
        driftState = DriftState.No;
        ResetParams();
        // Points left over from before the disable are cleared here without being paid out.
        ClearDp();       
        SubscribeAchievements();
    }

    private void OnDisable()
    {
        UnsubscribeAchievements();
        m_driftScoreStatUpdater.SendCurrentToStat();
    }

    ObscuredFloat m_tandemMultiplier = new ObscuredFloat(1f);

    public RaceCar tandemLeader;

    /// <summary>
    /// Angle and speed are measured before CalcMinDriftAngle. The three state updates then run in
    /// sequence, so one step can move No to Drift and immediately run the Drift logic.
    /// AnalizeDriftState then scores against the final state.
    /// </summary>
    private void FixedUpdate()
    {
        if (!m_car || !m_start)
            return;
        if (!CheckAllowedDrift())
        {
            // Leaving the allowed area mid-drift ends the drift through DriftFail, which pays out
            // and may raise driftFailedEvent.
            if (driftState != DriftState.No)
            {
                DriftFail();
            }
            return;
        }

        // Called from FixedUpdate, Time.deltaTime yields the fixed timestep.
        var dt = Time.deltaTime;
        
        // Below 0.01 m/s the velocity direction is not meaningful, so the angle is zeroed and
        // movement set to No, which prevents a drift from starting.
        if (m_carX.speedMPS > 0.01f)
        {
            float md;
            CalcDriftAngleAndForwardSide(out md, out m_movementType);
            m_driftAngle.Set(md);
        }
        else
        {
            m_driftAngle.Set(0f);
            m_movementType = DriftController.MovementType.No;
        }

        var speed = m_carX.speedKMH;
        m_speed.Set(speed);
        // Dropping to 30 km/h or less forces No. UpdateDriftStateNo runs right after and pays out
        // pending points in the same step.
        if (speed <= START_SPEED_LIMIT)
            driftState = DriftState.No;

        CalcMinDriftAngle();
        UpdateDriftStateNo();
        UpdateDriftStateDrift(dt);
        UpdateDriftStateChange(dt);
        AnalizeDriftState(dt);
    }

    /// <summary>
    /// Resets achievements before the payout and, unlike DriftFail, never raises driftFailedEvent.
    /// </summary>
    public void StopDrift()
    {
        ResetAchievements();
        EarnPoints();
        driftState = DriftState.No;
        m_drift = false;
        ResetParams();
    }

    ObscuredFloat m_comboMultipiler;
    ObscuredFloat m_comboReadyProgress;
    ObscuredFloat m_pointsEarnSpeed;

    ObscuredFloat m_driftTime;
    float m_noDriftTime;

    ObscuredFloat m_expPoints;
    ObscuredFloat m_driftPoints;
    StatsCachedUpdater m_driftScoreStatUpdater;
    ObscuredFloat m_extraDriftPoints;

    float m_minDriftAngle;
    ObscuredFloat m_driftAngle;
    ObscuredFloat m_signAngle;
    ObscuredFloat m_speed;

    float m_startDriftZone;
    float m_endDriftZone;

    bool m_start;

    private void Update()
    {
        if (!m_car || !m_start)
            return;

        // Achievements tick only for a solo car or for the car that is itself the tandem leader;
        // followers skip them.
        if (tandemLeader == null || tandemLeader == m_car)
        {
            UpdateAchievements(Time.deltaTime);
        }
    }    

    /// <summary>
    /// Returns the side of targetDir relative to fwd around up. Cross(forward (0,0,1), right
    /// (1,0,0)) is (0,1,0), so a target to the right gives +1 and one to the left gives -1. A
    /// parallel target gives 0 and falls to +1.
    /// </summary>
    public float AngleDir(Vector3 fwd, Vector3 targetDir, Vector3 up)
    {
        var perp = Vector3.Cross(fwd, targetDir);
        var dir = Vector3.Dot(perp, up);

        if (dir < 0.0)
        {
            return -1f;
        }
        return 1f;
    }

    public void ForceEarnPoints()
    {
        EarnPoints();
    }

    /// <summary>
    /// Sets the drift rules and the checkpoint source, then enables FixedUpdate and Update through
    /// m_start.
    /// </summary>
    public void Configure(bool allowDriftOnOutsideTrack, bool allowRepeatDrift, bool considerWrongWay, CheckpointManager checkpointManager)
    {
        m_allowDriftOnOutsideTrack = allowDriftOnOutsideTrack;

        m_allowRepeatDrift = allowRepeatDrift;

        m_considerWrongWay = considerWrongWay;

        m_checkpointManager = checkpointManager;

        m_start = true;
    }

    #region achievement

    private void SubscribeAchievements()
    {
        for (int i = 0; i < m_achievementList.Count; i++)
        {
            m_achievementList[i].Subscribe(CollectAchievement);
        }
    }

    private void UnsubscribeAchievements()
    {
        for (int i = 0; i < m_achievementList.Count; i++)
        {
            m_achievementList[i].Unsubscribe(CollectAchievement);
        }
    }

    private void UpdateAchievements(float dt)
    {
        int count = m_achievementList.Count;
        for (int i = 0; i < count; i++)
        {
            var achievement = m_achievementList[i];
            // With a leader set, only achievements flagged isWorkInTandems advance.
            if (tandemLeader == null || achievement.isWorkInTandems)
            {
                achievement.Update(dt);
            }
        }
    }

    private void ResetAchievements()
    {
        for (int i = 0; i < m_achievementList.Count; i++)
        {
            m_achievementList[i].Reset();
        }
    }

    private void CollectAchievement(BaseDriftAchievement.AchievementType type, int order, float reward)
    {
        // All types except the three clipping and addition types are scaled by the floored combo.
        // For example, a reward of 100 at combo 2.7 becomes 200.
        if (type != BaseDriftAchievement.AchievementType.ClippingZone && type != BaseDriftAchievement.AchievementType.ClippingPoint && type != BaseDriftAchievement.AchievementType.Addition)
            reward *= Mathf.FloorToInt(comboMultipiler);

        int addValue = Mathf.FloorToInt(reward);

        var stat = type.ToStat();
        if (stat != StatsManager.EStats.None)
            StatsManager.AddToStat(stat, addValue);

        // The unfloored reward goes into extra points and the score updater, while the stat
        // receives the floored value.
        m_extraDriftPoints.Add(reward);
        m_driftScoreStatUpdater.AddDelta(reward);

        // Addition rewards count toward points but are never shown in the drift event UI.
        if (type != BaseDriftAchievement.AchievementType.Addition)
            UIDriftEventsContext.Show(type, order, addValue);
    }

    #endregion

    #region clipping zone

    public void ClippingZoneReaction(ClippingZoneInfo zone)
    {
        // Zones are only enqueued here. The queues are public and this class never dequeues them.
        queueClippingZones.Enqueue(zone);
    }

    public void ClippingPointReaction(ClippingPointInfo point)
    {
        queueClippingPoints.Enqueue(point);
    }

    public void CustomClippingPointReaction(ClippingPointInfo point)
    {
        queueCustomClippingPoints.Enqueue(point);
    }
    #endregion

    /// <summary>
    /// Runs every step while in No. Each step it resets timers and combo and pays out anything
    /// pending. After a switch to Drift it still resets and pays out, so a new drift starts from
    /// zero time at base combo.
    /// </summary>
    private void UpdateDriftStateNo()
    {
        if (driftState != DriftState.No)
            return;

        // A drift starts only above 30 km/h, with the angle above the speed-dependent minimum,
        // moving forward and with the car on the ground.
        if ((m_speed.Get() > START_SPEED_LIMIT) && (m_driftAngle.Get() > m_minDriftAngle) && (m_movementType == MovementType.Forward) && m_car.onGround)
        {
            driftState = DriftState.Drift;
            UIDriftEventsContext.ResetDriftFail();
        }

        ResetParams();
        EarnPoints();
    }

    private void UpdateDriftStateDrift(float dt)
    {
        if (driftState != DriftState.Drift)
            return;

        m_driftTime.Add(dt);
        // An angle below the minimum while still moving forward is treated as a possible side
        // switch (Change), not an end. m_noDriftTime starts timing the gap.
        if (m_driftAngle.Get() < m_minDriftAngle && m_movementType == MovementType.Forward)
        {
            driftState = DriftState.Change;
            m_noDriftTime = 0f;
        }

        // A Fail movement type ends the drift at once, paying out through DriftFail.
        if (m_movementType == MovementType.Fail)
        {
            DriftFail();
        }
    }

    private void UpdateDriftStateChange(float dt)
    {
        if (driftState != DriftState.Change)
            return;

        m_driftTime.Add(dt);
        // Drift time keeps running during Change, so returning to Drift does not wait for the
        // start delay again.
        m_noDriftTime += dt;

        //<--- Нужно для того чтобы после слишком долгого ожидания обнулить комбо и не продлять дрифт теоретически до бесконечности

        if (m_noDriftTime > m_drStats.drNoTimeLimit)
        {
            driftState = DriftState.No;
            return;
        }

        // Going back to Drift samples driftSide again through the state setter.
        if (m_driftAngle.Get() > m_minDriftAngle && m_movementType == MovementType.Forward)
        {
            driftState = DriftState.Drift;
        }
    }

    public void RegisterCollision(Collision collInfo)
    {
    }

    private void AnalizeDriftState(float dt)
    {
        float addDp = 0f;
       
        if(tandemLeader != null && tandemLeader != m_car)
        {
            // Both cars are projected onto this car's track centre line, and the first out value
            // is compared as a position along it.
            var leader = m_car.positionOnSpline.track.centerLine;
            float transit = 0f, leaderTransit = 0f, transit2 = 0f;
            leader.ProjectPoint(m_car.getTransform.position, out transit, out transit2);
            leader.ProjectPoint(tandemLeader.getTransform.position, out leaderTransit, out transit2);
            var transit3 = Mathf.Abs(leaderTransit - transit);            
            var dirZone = Quaternion.Angle(m_car.transform.rotation, tandemLeader.transform.rotation);            
            // Gap factor: a gap under 10 gives 5, a gap of 20 gives 5 - 10/5 = 3, and a gap of 35
            // or more gives 0.
            float dpDecrease = transit3 < ANG_RANGE_MAX ? 5f : Mathf.Clamp(5f - (transit3 - ANG_RANGE_MAX) / 5f, 0f, 5f);            
            // Heading factor: 0° gives 1, 45° gives 0.5, and 90° or more gives 0. A gap of 20 at
            // 45° therefore gives a tandem multiplier of 1.5.
            float comboMultiplier = Mathf.Clamp01(1f - dirZone / 90f);
            m_tandemMultiplier.Set(dpDecrease * comboMultiplier);
            m_comboReadyProgress.Set(dpDecrease / 5f);
            m_comboMultipiler.Set(comboMultiplier);

            // A follower whose position is past the leader's earns nothing.
            if (transit > leaderTransit)
            {
                m_tandemMultiplier.Set(0f);
            }
        }

        // Points accrue only in Drift and only after drBeginTimeLimit seconds of drift time.
        if (driftState == DriftState.Drift && m_driftTime.Get() > m_drStats.drBeginTimeLimit)
        {
            m_drift = true;

            // The angle is floored at 10 before subtracting 5, and the speed is offset by 20. For
            // example, 30° at 80 km/h with dt 0.02 gives 25 × 60 × 0.02 = 30, times calcDpCoeff.
            addDp = (Mathf.Max(m_driftAngle.Get(), ANG_RANGE_MAX) - 5f) * (m_speed.Get() - ANG_RANGE_MIN) * dt * m_drStats.calcDpCoeff;
            // The per-second earning rate feeds the combo threshold in ComboUpdate and the quality
            // tiers in UpdateDriftQuality.
            m_pointsEarnSpeed.Set(dt > 0f ? addDp / dt : 0f);

            // The leader earns experience only; no drift points are added in this branch.
            if (tandemLeader == m_car)                
            {
                //<--leaderlogic
                m_comboMultipiler.Set(1f);
                m_tandemMultiplier.Set(1f);
                m_expPoints.Add(dt * comboMultipiler);
            }
            else if (tandemLeader != null)
            {
                // A follower's points are 5 × addDp × tandem multiplier, with no combo factor.
                var neededProg = 5f * addDp * m_tandemMultiplier.Get();

                m_driftPoints.Add(neededProg);
                m_driftScoreStatUpdater.AddDelta(neededProg);
                //<-- friendlogic
                m_expPoints.Add(dt * m_tandemMultiplier.Get());
            }
            else
            {
                m_tandemMultiplier.Set(1f);

                // A solo car's points use the unfloored combo, unlike achievement rewards.
                var neededProg = addDp * comboMultipiler;
                m_driftPoints.Add(neededProg);
                m_driftScoreStatUpdater.AddDelta(neededProg);

                m_expPoints.Add(dt * comboMultipiler);
            }
        }
        else
        {
            m_drift = false;
            m_pointsEarnSpeed.Set(0f);
        }

        // Runs every step, including when not scoring, so the combo bar also decays or resets
        // between drifts.
        ComboUpdate(addDp, dt);
        UpdateDriftQuality(pointsEarnSpeed);
    }
    
    private void ComboUpdate(float dp, float dt)
    {
        // The target for the current level comes from the sequence index. Threshold and decay come
        // from the floored combo minus one, so combo 2.5 reads entry 1.
        int currSequenceDp = m_drStats.GetSequenceDp(m_sequenceDpIndex);

        var dpProgInfo = m_drStats.GetDpProgressInfo(Mathf.FloorToInt(comboMultipiler) - 1);
        if (pointsEarnSpeed > dpProgInfo.thresholdDpSpeed)
        {
            //dp до смены коэфа комбо
            m_sequenceDpProgress += dp;
            // Progress stays within 0 and the current target.
            m_sequenceDpProgress = Mathf.Clamp(m_sequenceDpProgress, 0f, currSequenceDp);

            float dpProgress = currSequenceDp > 0 ? m_sequenceDpProgress / currSequenceDp : 0f;
            // A bar at 99% or more counts as full.
            bool nextCombo = dpProgress >= 0.99f;

            if (tandemLeader == null)
            {
                m_comboReadyProgress.Set(Mathf.Clamp01(dpProgress));
            }

            //пора в следующую сетку dp
            if (nextCombo && comboMultipiler < m_drStats.maxCombo)
            {
                //инкремент комбо
                float nextCombo_ = comboMultipiler;
                nextCombo_ += m_drStats.comboDelta;
                nextCombo_ = Mathf.Clamp(nextCombo_, m_drStats.minCombo, m_drStats.maxCombo);
                // Rounds to one decimal and adds 0.001, so a value such as 2.0 stays 2 under the
                // FloorToInt calls elsewhere.
                m_comboMultipiler.Set(Mathf.RoundToInt(nextCombo_ * 10f) / 10f + 0.001f); //чтобы не было ошибок округления между клиентом и сервером

                multiplierIncEvent.Call(m_drStats.comboDelta);

                //сделать индекс следующей dp сетки
                SequenceIncNextDp();
            }
        }
        else
        {
            //падем dp до нужного комбо
            float dpDecreaseSpeed = dpProgInfo.decreaseTime > 0f ? currSequenceDp / dpProgInfo.decreaseTime : 0f;
            m_sequenceDpProgress -= dpDecreaseSpeed * dt;
            m_sequenceDpProgress = Mathf.Clamp(m_sequenceDpProgress, 0f, currSequenceDp);

            float dpProgress = currSequenceDp > 0 ? m_sequenceDpProgress / currSequenceDp : 0f;
            if (tandemLeader == null)
            {
                m_comboReadyProgress.Set(Mathf.Clamp01(dpProgress));
            }

            // At empty, the combo drops one step and the bar refills to the previous level's full
            // target, so decay continues from there. At minimum combo the sequence is cleared
            // instead.
            if (dpProgress <= 0f)
            {
                if (comboMultipiler > m_drStats.minCombo)
                {
                    //декремент комбо
                    m_comboMultipiler.Set(Mathf.Clamp(m_comboMultipiler.Get() - m_drStats.comboDelta, m_drStats.minCombo, m_drStats.maxCombo));
                    //сделать индекс следующей dp сетки
                    SequenceDecNextDp();
                }
                else
                    ClearSequenceProgress();
            }
        }
    }

    private void ComboPenalty(float amount)
    {

        // Lowers the combo by amount within min and max, then empties the bar at level 0.
        m_comboMultipiler.Set(Mathf.Clamp(m_comboMultipiler.Get() - amount, m_drStats.minCombo, m_drStats.maxCombo));
        ClearSequenceProgress();

        comboPenaltyEvent.Call(amount);
    }

    private void DriftStateChanged(DriftState drState)
    {
        // The side is fixed when Drift is entered. Velocity to the right of the car's forward maps
        // to Left.
        if (drState == DriftState.Drift)
        {
            driftSide = ClockwiseRotation() ? DriftSide.Left : DriftSide.Right;
        }
        else if (drState == DriftState.No)
        {
            driftSide = DriftSide.No;
        }
    }

    private bool CheckAllowedDrift()
    {
        // No drift is allowed while the checkpoint manager reports no time or 0.2 or less.
        var checkTandem = m_checkpointManager.GetTotalTime(m_car, true);

        if(checkTandem == null || checkTandem.Value <= 0.2f)
            return false;
        
        if (m_considerWrongWay && m_car.wrongWay)
            return false;

        if (m_car.offRoad)
            return false;

        // Without repeats, each stretch of forward distance can be scored once, inside a zone that
        // shrinks as the car drives.
        if (!m_allowRepeatDrift)
        {
            float currDriftForward = m_checkpointManager.GetForwardDistanceFromStart(m_car);
            if (m_firstDriftZoneChecked)
            {
                // Beyond 1000 the capture is put off: the flag stays set and drifting stays
                // blocked until the car reports a smaller distance.
                if (currDriftForward > 1000)
                    return false;

                m_firstDriftZoneChecked = false;

                m_startDriftZone = currDriftForward;                
                m_endDriftZone =  m_checkpointManager.GetTrackConfigurationLength(m_car);
            }

            // Outside the band from start minus 2 to end plus 2, drifting is blocked.
            if (!(m_startDriftZone - DISTANCE_TOLERANCE < currDriftForward && currDriftForward < m_endDriftZone + DISTANCE_TOLERANCE))
                return false;

            // The nearer end moves to the car's position. With start 100, end 1500 and the car at
            // 300, the start becomes 300, so driving back below 298 blocks drifting.
            if (Mathf.Abs(currDriftForward - m_startDriftZone) < Mathf.Abs(currDriftForward - m_endDriftZone))            
                m_startDriftZone = Mathf.Max(currDriftForward, m_startDriftZone);            
            else
                m_endDriftZone = Mathf.Min(currDriftForward, m_endDriftZone);
            
        }

        //--- дрифт на внешнем трэке запрещен
        if (!m_allowDriftOnOutsideTrack && !m_car.positionOnSpline.isInsideTrack)
            return false;

        return true;
    }

    private void CalcMinDriftAngle()
    {
        // Linear blend over 30–120 km/h: 30 gives 20°, 75 gives 15°, and 120 or above gives 10°.
        float clamp = Mathf.Clamp01((m_speed.Get() - SPEED_RANGE_MIN) / (SPEED_RANGE_MAX - SPEED_RANGE_MIN));
        m_minDriftAngle = ANG_RANGE_MIN * (1f - clamp) + ANG_RANGE_MAX * clamp;
    }
        
    private void CalcDriftAngleAndForwardSide(out float angle, out MovementType movementType)
    {
        float dot2 = Vector3.Dot(m_carX.getTransform.forward, m_carX.velocity.normalized);

        m_signAngle.Set(AngleDir(m_carX.getTransform.forward, m_carX.velocity.normalized, m_carX.getTransform.up));

        // The clamp to ±0.999 keeps Acos in its domain and limits the angle to roughly
        // 2.6°–177.4°.
        angle = Mathf.Acos(Mathf.Clamp(dot2, -0.999f, 0.999f)) * 180f / Mathf.PI;

        angle = Mathf.Abs(angle);


        //--- что бы не дриф считался когда трансформом передом перекручивает скорость
        if (!m_car.flipped)
        {
            // A forward velocity component, or an active drift still within angleBackwardLimit,
            // counts as Forward below angleBackwardMin and Backward above it. Otherwise the result
            // is Fail beyond the limit and No within it. A flipped car always fails.
            if (dot2 > 0f || (angle < m_drStats.angleBackwardLimit && isDrift))
            {
                movementType = angle < m_drStats.angleBackwardMin ? MovementType.Forward : MovementType.Backward;
            }
            else
            {
                movementType = angle > m_drStats.angleBackwardLimit ? MovementType.Fail : MovementType.No;
            }
        }
        else
        {
            movementType = MovementType.Fail;
        }
    }

    private bool ClockwiseRotation()
    {
        var p = Vector3.Cross(m_carX.getTransform.forward, m_carX.velocity.normalized);
        return Vector3.Dot(p, Vector3.up) > 0f;
    }

    /// <summary>
    /// The three event flags are read from StatsManager once, at the first payout with points, and
    /// kept for the component's lifetime.
    /// </summary>
    private bool m_IsInitiated;
    private bool m_IsWinterfallTrackActive;
    private bool m_IsVoodoActive;
    private bool m_IsCamaroActive;

    private void EarnPoints()
    {        
        if (pointsAndExtraPoints > 0)
        {
            if (!m_IsInitiated)
            {
                m_IsInitiated = true;

                m_IsWinterfallTrackActive = StatsManager.IsWinterfallTrackActive();
                m_IsVoodoActive = StatsManager.IsVoodoActive();
                m_IsCamaroActive = StatsManager.IsCamaroActive();
            }

            // Each active event stat receives the same floored total.
            var toAdd = pointsAndExtraPoints;
            if (m_IsWinterfallTrackActive)
            {
                StatsManager.AddToStat(StatsManager.EStats.WinterDrift, toAdd);
            }

            if (m_IsVoodoActive)
            {
                StatsManager.AddToStat(StatsManager.EStats.Voodoo, toAdd);
            }

            if (m_IsCamaroActive)
            {
                StatsManager.AddToStat(StatsManager.EStats.DriftGuardian, toAdd);
            }

            earnedPointsEvent.Call(pointsAndExtraPoints);
            // The event carries the base drift points only, without extras, alongside the current
            // race state's drift points. It casts States.mainCurrent to BaseRaceModeState.
            GameEvents.DriftPointsEarned(new GameEvents.DriftPointsInfo(m_driftPoints.Get(), ((States.mainCurrent as BaseRaceModeState).currentDriftPoints)));            
        }

        // Experience is paid even when there are no points.
        if (m_expPoints.Get() > 0f)
        {
            GameEvents.DriftExpEarned(new GameEvents.DriftExpInfo(m_expPoints.Get()));
        }

        // Clearing also resets quality to Min. Combo and timers are left to ResetParams.
        ClearDp();
    }

    private void DriftFail()
    {
        // Points are captured first because EarnPoints clears them. driftFailedEvent fires only if
        // something was earned.
        var lastPointsEarned = pointsAndExtraPoints;
        
        driftState = DriftState.No;
        m_drift = false;
        ResetParams();
        EarnPoints();

        if (lastPointsEarned > 0)
            driftFailedEvent.Call();
    }

    private void ClearDp()
    {
        m_driftPoints.Set(0f);
        m_extraDriftPoints.Set(0f);
        m_expPoints.Set(0f);
        driftQuality = EDriftQuality.Min;
    }

    /// <summary>
    /// Resets timing and combo but keeps points, which survive until EarnPoints.
    /// </summary>
    private void ResetParams()
    {
        m_noDriftTime = 0f;
        m_driftTime.Set(0f);
        m_comboMultipiler.Set(m_drStats.minCombo);        
        ClearSequenceProgress();
    }

    private int m_sequenceDpIndex = 0;
    private float m_sequenceDpProgress = 0f;
    private void SequenceIncNextDp()
    {
        // At the last level, the sequence wraps to level 0 with an empty bar instead of advancing.
        if (m_sequenceDpIndex < m_drStats.sequenceDpLength - 1)
        {
            m_sequenceDpIndex++;
            m_sequenceDpProgress = 0f;
            m_comboReadyProgress.Set(0f);
        }
        else
        {
            ClearSequenceProgress();
        }
    }

    /// <summary>
    /// Steps back a level, wrapping from 0 to the last level, and starts that level's bar full.
    /// </summary>
    private void SequenceDecNextDp()
    {
        if (m_sequenceDpIndex > 0)
        {
            m_sequenceDpIndex--;
        }
        else
        {
            m_sequenceDpIndex = m_drStats.sequenceDpLength - 1;
        }

        m_sequenceDpProgress = m_drStats.GetSequenceDp(m_sequenceDpIndex);
        m_comboReadyProgress.Set(1f);
    }

    private void ClearSequenceProgress()
    {
        m_sequenceDpIndex = 0;
        m_sequenceDpProgress = 0;
        m_comboReadyProgress.Set(0f);
    }

    private void UpdateDriftQuality(float dpSpeed)
    {
        // Tiers are tested in order, so thresholds 1, 2 and 3 are expected to ascend. A rate of
        // exactly a threshold falls into the higher tier.
        if (dpSpeed < m_drStats.qualityDpSpeed_1)
        {
            driftQuality = EDriftQuality.Min;
        }
        else if (dpSpeed < m_drStats.qualityDpSpeed_2)
        {
            driftQuality = EDriftQuality.Secondary1;
        }
        else if (dpSpeed < m_drStats.qualityDpSpeed_3)
        {
            driftQuality = EDriftQuality.Secondary2;
        }
        else
        {
            driftQuality = EDriftQuality.Max;
        }
    }

    private DriftState m_driftState;

    private MovementType m_movementType;
}
