/// <summary>
/// Counts down about four seconds after Play: m_timer starts at 4 and falls each frame, and its
/// floor shows 3, 2, 1, 0. Reaching zero, or pressing escape, stops the countdown, fires
/// onFinishedEvent and hides the view.
/// </summary>
public class UIEliminationCountdownContext : Binding.Base.BaseBindingBehaviourTarget
{
	private Binding.IntProperty m_count = new Binding.IntProperty(-1);

	private float m_timer = -1f;

	public event System.Action onFinishedEvent;

	public void Play()
	{
		m_count.value = 3;
		m_timer = m_count.value + 1;
	}

	public void Stop()
	{
		m_count.value = -1;
		m_timer = -1f;
	}

	public void OnFinished()
	{
		Stop();
		this.onFinishedEvent.Call();
		Hide();
	}

	protected override bool OnEscape()
	{
		OnFinished();
		return true;
	}

	private void Update()
	{
		if (m_timer >= 0f)
		{
			m_timer -= UnityEngine.Time.deltaTime;
			m_count.value = UnityEngine.Mathf.FloorToInt(m_timer);
			if (m_timer <= 0f)
			{
				OnFinished();
			}
		}
	}
}
