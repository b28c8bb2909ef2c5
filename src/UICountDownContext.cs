/// <summary>
/// Drives the race-start countdown shown through the bound m_count value, which is -1 when hidden
/// and then runs 0 to 3, with a sound on each step. It has two modes. DoStart() runs a fixed timer
/// in FixedUpdate, while DoStart(car, startLine) runs a coroutine task that paces each step by how
/// close the car is to the start line. Both modes raise onFinishedEvent on the last step and then
/// hide the view, and Pause, Unpause and Stop act on the task and the timer flags.
/// </summary>
public class UICountDownContext : Binding.Base.BaseBindingBehaviourTarget
{
	private const int COUNT_MAX = 4;

	private Utils.Task m_task;

	private bool m_started;

	private bool m_playing;

	private float m_timer;

	private Binding.IntProperty m_count = new Binding.IntProperty(-1);

	private float m_delayTime = 1f;

	private float m_crossfadeTime = 0.5f;

	public event System.Action onFinishedEvent;

	protected override void OnActivate()
	{
		base.OnActivate();
		if (!m_started)
		{
			// Passing through 0 before -1 makes the property change even when it already holds -1,
			// so bound views see a reset.
			m_count.value = 0;
			m_count.value = -1;
			m_timer = 0f;
			m_playing = false;
			m_started = false;
		}
	}

	public float GetCountdownTime()
	{
		return 3f * (m_delayTime + m_crossfadeTime);
	}

	public void DoStart()
	{
		if (m_task != null)
		{
			m_task.Stop();
			m_task = null;
		}
		m_started = true;
		m_playing = true;
		m_timer = 0f;
	}

	public void DoStart(RaceCar car, StartLine startLine)
	{
		if (m_task != null)
		{
			m_task.Stop();
			m_task = null;
		}
		m_started = false;
		m_playing = false;
		m_timer = 0f;
		m_task = new Utils.Task(WorkerTaskFunction2(car, startLine), true);
	}

	public void Pause()
	{
		if (m_task != null && !m_task.paused)
		{
			m_task.Pause();
		}
		m_playing = false;
	}

	public void Unpause()
	{
		if (m_task != null && m_task.paused)
		{
			m_task.Unpause();
		}
		m_playing = true;
	}

	public void Stop()
	{
		if (m_task != null)
		{
			m_task.Stop();
		}
		m_timer = 0f;
		m_playing = false;
		m_started = false;
	}

	private void FixedUpdate()
	{
		if (m_started && m_playing)
		{
			m_timer += UnityEngine.Time.fixedDeltaTime;
			float num = m_delayTime + m_crossfadeTime;
			// Step index from elapsed time: with 1.5 s steps, an m_timer of 3.2 gives 2. The first
			// tick after DoStart yields 0, which differs from the initial -1, so the first state
			// plays at once.
			int num2 = UnityEngine.Mathf.FloorToInt(m_timer / num);
			if (num2 != m_count.value)
			{
				PlayState(num2);
			}
			if (m_timer >= GetCountdownTime())
			{
				this.onFinishedEvent.Call();
				Stop();
				Invoke("Hide", m_delayTime);
			}
		}
	}

	private void PlayState(int state)
	{
		int num = 3;
		// The final sound is chosen from the unclamped state, so only a state of exactly 3 gets
		// it.
		m_count.value = UnityEngine.Mathf.Clamp(state, 0, num);
		SoundController.Play2DUISound((state == num) ? SoundSample.UI_COUNTDOWN_FINAL : SoundSample.UI_COUNTDOWN, 0f, 1f);
	}

	private System.Collections.IEnumerator WorkerTaskFunction2(RaceCar car, StartLine startLine)
	{
		if (States.mainCurrent is BaseRaceState state)
		{
			while (!state.startPlayPressed)
			{
				yield return null;
			}
		}
		int stateMax = 3;
		float delay = m_delayTime + m_crossfadeTime;
		float timeTotal = (float)stateMax * delay;
		m_count.value = -1;
		for (int i = 0; i <= 3; i++)
		{
			// A destroyed car or a missing spline position ends the task without raising
			// onFinishedEvent or hiding.
			if (!car || !car.positionOnSpline)
			{
				yield break;
			}
			bool isLast = i == stateMax;
			float distance = car.positionOnSpline.GetDistanceBetweenPositions(startLine.distance, car.positionOnSpline.distanceAlongCenterLine + car.lengthFront);
			// Distance the car would cover in timeTotal seconds at its current speed and
			// acceleration, v*t + a*t*t/2. At 10 m/s and 2 m/s² over 4.5 s that is 45 + 20.25 =
			// 65.25 m, and the step waits until the car is no farther than that.
			float carMove = car.carX.speedMPS * timeTotal + car.carX.longAccel * timeTotal * timeTotal / 2f;
			while (distance > carMove)
			{
				yield return null;
				if (!car || !car.positionOnSpline)
				{
					yield break;
				}
				distance = car.positionOnSpline.GetDistanceBetweenPositions(startLine.distance, car.positionOnSpline.distanceAlongCenterLine + car.lengthFront);
				carMove = car.carX.speedMPS * timeTotal + car.carX.longAccel * timeTotal * timeTotal / 2f;
			}
			// timeTotal runs 4.5, 3, 1.5 and then 0, so the last step waits for a predicted travel
			// of zero.
			timeTotal -= delay;
			PlayState(i);
			GameEvents.RaceStartCountDown(stateMax - i);
			if (isLast)
			{
				this.onFinishedEvent.Call();
			}
			yield return new UnityEngine.WaitForSeconds(m_delayTime);
		}
		Hide();
	}

	protected override bool OnEscape()
	{
		Hide();
		return true;
	}
}
