/*
 * Drives the race HUD's drift points and combo display. Init supplies the drift controller; Start
 * then subscribes to its failure and earned-points events. Each call to Refresh feeds in the
 * running points total, and points gained since a display started are shown as progress and faded
 * in. Once three seconds pass without a gain outside a drift, the display fades out. The combo
 * multiplier and readiness are mirrored into properties, and an active wrong-way warning hides the
 * points and stops these updates.
 */
using Binding;
using Binding.Base;
using UnityEngine;
using System.Collections;

public class UIRacePointsComboContext : BehaviourBindingTarget
{
    DriftController m_driftController;

    private FloatProperty m_comboReadyProgress = new FloatProperty();
    private FloatProperty m_dpProgressVisibility = new FloatProperty(0);
    private IntProperty m_driftProgress = new IntProperty();
    private FloatProperty m_comboMultipiler = new FloatProperty();
    private BoolProperty m_isComboUpEvent = new BoolProperty(false);
    private BoolProperty m_isComboMultipiler = new BoolProperty(false);
    private BoolProperty m_isPointsActive = new BoolProperty(true);

    /// <summary>
    /// m_isShowingDP marks a running points display, m_currentDriftStartPoints is the total that
    /// display started from, and m_lastDriftPoints is the total seen on the previous update.
    /// </summary>
    private bool m_isShowingDP = false;
    private int m_currentDriftStartPoints;
    private int m_lastDriftPoints;
    /// <summary>
    /// Time after which the display may fade out; each gain pushes it three seconds ahead.
    /// </summary>
    private float m_hideAddedDPAt;
    private bool m_showWrongWayWarning;

    [HideInInspector]
    public bool IsAllowWrongWay;

    public bool m_dpVisibility = false;

    private Coroutine m_corotine;

    /// <summary>
    /// Must be called before Start; otherwise Start and Refresh do nothing and no events are
    /// subscribed.
    /// </summary>
    public void Init(DriftController driftController)
    {
        m_driftController = driftController;
    }

    void SetComboMultipiler(float value)
    {
        // Changes under 0.01 count as no change and clear the combo-up flag. Example: 1.5 to 2.0
        // sets it, while 2.0 to 1.0 clears it and also clears the multiplier flag.
        if (Mathf.Abs(m_comboMultipiler.value - value) < 0.01f)
        {
            m_isComboUpEvent.value = false;
            return;
        }

        m_isComboUpEvent.value = value > 1f && value > m_comboMultipiler.value;
        m_comboMultipiler.value = value;
        m_isComboMultipiler.value = value > 1f;
    }

    private void OnEnable()
    {
        // Points visibility follows the console setting each time the object is enabled.
        m_isPointsActive.value = GameConsole.Bool["r_points"];
    }

    void Start()
    {
        if (m_driftController == null) return;

        m_isComboUpEvent.value = false;
        UpdateDriftPointsUi(0);
        SetComboMultipiler(1);

        m_driftController.driftFailedEvent += OnDriftFailedEventHandle;
        m_driftController.earnedPointsEvent += OnDriftEarnedPointsEvent;
    }

    private void OnDestroy()
    {
        if (m_driftController == null) return;
        m_driftController.driftFailedEvent -= OnDriftFailedEventHandle;
        m_driftController.earnedPointsEvent -= OnDriftEarnedPointsEvent;
    }

    public void ResetAll()
    {
        ResetDp();
        m_lastDriftPoints = 0;
        m_isShowingDP = false;

        FadeUI(false);
    }

    private void ResetDp()
    {
        m_driftProgress.value = 0;
    }

    private void OnDriftEarnedPointsEvent(int dp)
    {
        m_currentDriftStartPoints = m_lastDriftPoints;
    }

    private void UpdateDriftPointsUi(int dp)
    {
        // dp is the running total. Example: a previous total of 100 and a new 130 add 30, so a new
        // display starts from 100 and shows 30; a later 150 then shows 50.
        var addedDp = dp - m_lastDriftPoints;

        if (addedDp < 1)
        {
            // Fades out only once the drift has ended and three seconds have passed since the last
            // gain.
            if (m_driftController.driftState == DriftController.DriftState.No && m_isShowingDP
                        && Time.time > m_hideAddedDPAt)
            {
                m_isShowingDP = false;
                FadeUI(false, false);
            }
        }
        else
        {
            if (!m_isShowingDP)
            {
                if (m_driftController.isDrift && m_driftController.tandemLeader == null)
                {
                    ResetDp();
                }
                m_currentDriftStartPoints = dp - addedDp;
                m_isShowingDP = true;

                FadeUI(true, false);
            }

            var currentDrift = dp - m_currentDriftStartPoints;
            m_hideAddedDPAt = Time.time + 3;
            m_driftProgress.value = currentDrift;
        }

        m_lastDriftPoints = dp;
    }

    private bool IsWrongWayWarning()
    {
        // The warning counts only when IsAllowWrongWay is set.
        if (!IsAllowWrongWay) return false;

        return m_showWrongWayWarning;
    }

    private void OnWrongWayChanged()
    {
        if (IsWrongWayWarning())
        {
            FadeUI(false);
        }
    }

    private void UpdateWrongWayWarning()
    {
        if (m_showWrongWayWarning != m_driftController.raceCar.wrongWay)
        {
            m_showWrongWayWarning = m_driftController.raceCar.wrongWay;
            OnWrongWayChanged();
        }
    }

    public void Refresh(int dp)
    {
        if (m_driftController == null) return;

        UpdateWrongWayWarning();

        // While the warning shows, points, combo readiness and multiplier are not updated.
        if (IsWrongWayWarning()) return;

        UpdateDriftPointsUi(dp);
        m_comboReadyProgress.value = m_driftController.comboReadyProgress;
        SetComboMultipiler(m_driftController.comboMultipiler);
    }

    private void OnDriftFailedEventHandle()
    {
        ResetDp();
    }

    private void FadeUI(bool fadeIn, bool force = true)
    {
        // Any running fade is stopped first so two fades never overlap. With force, visibility is
        // set at once. Otherwise it animates at 3 per second in (about 0.33 s from 0) and 2 per
        // second out (0.5 s from 1).
        if (m_corotine != null)
        {
            StopCoroutine(m_corotine);
            m_corotine = null;
        }

        if (force)
        {
            m_dpProgressVisibility.value = fadeIn ? 1 : 0;
        }
        else
        {
            m_corotine = StartCoroutine(_FadeUI(fadeIn, fadeIn ? 3 : 2));
        }
    }

    private IEnumerator _FadeUI(bool fadeIn, float fadeSpeed)
    {
        float alphaEnd = fadeIn ? 1 : 0;

        // MoveTowards lands exactly on the target, so the equality test ends the loop.
        while (m_dpProgressVisibility.value != alphaEnd)
        {
            m_dpProgressVisibility.value =
                Mathf.MoveTowards(m_dpProgressVisibility.value, alphaEnd, fadeSpeed * Time.deltaTime);
            yield return null;
        }
    }

}
