/// <summary>
/// Shows the race-end banner as a finish, a time-out or custom text, then closes it. Play(false)
/// shows finish at once, and Play(true) shows time-out after 1 s. Each then fires onFinishedEvent
/// and hides after SHOW_TIME's 5 s, while escape does so immediately. Stop and deactivation drop
/// the listeners, and deactivation also cancels pending timers.
/// </summary>
public class UIFinishContext : Binding.Base.BaseBindingBehaviourTarget
{
	public const float SHOW_TIME = 5f;

	private Binding.BoolProperty m_finish = new Binding.BoolProperty();

	private Binding.BoolProperty m_timeIsOut = new Binding.BoolProperty();

	private Binding.BoolProperty m_custom = new Binding.BoolProperty();

	private Binding.StringProperty m_customText = new Binding.StringProperty();

	public event System.Action onFinishedEvent;

	protected override void OnDeactivate()
	{
		CancelInvoke();
		this.onFinishedEvent = null;
		base.OnDeactivate();
	}

	public void PlayCustom(string text)
	{
		m_finish.value = false;
		m_timeIsOut.value = false;
		m_custom.value = true;
		m_customText.value = text;
		Invoke("OnFinished", 5f);
	}

	public void Play(bool timeIsOut)
	{
		m_finish.value = false;
		m_timeIsOut.value = false;
		m_custom.value = false;
		m_customText.value = "";
		if (timeIsOut)
		{
			Invoke("PlayTimeIsOut", 1f);
			return;
		}
		m_finish.value = true;
		Invoke("OnFinished", 5f);
	}

	private void PlayTimeIsOut()
	{
		m_timeIsOut.value = true;
		Invoke("OnFinished", 5f);
	}

	public void Stop()
	{
		this.onFinishedEvent = null;
		Hide();
	}

	public void OnFinished()
	{
		this.onFinishedEvent.Call();
		Hide();
	}

	protected override bool OnEscape()
	{
		OnFinished();
		return true;
	}
}
