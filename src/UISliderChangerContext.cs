/*
 * Connects a child Slider to a UISmoothSlideTrait so that navigation input moves the slider.
 * StartListenKeys makes a default trait bound to the slider's normalized value unless
 * AddSmoothSlideTrait supplied other accessors first. It then makes that trait the static active
 * instance and sets its actions. Update drives the trait once per frame.
 */
using UnityEngine.UI;
using GameInput;

public class UISliderChangerContext : Binding.Base.BaseBindingBehaviourTarget
{
	UISmoothSlideTrait m_smoothSlideTrait;

	public Slider			slider			{ get; private set; }
	public UISmoothSlideTrait	smoothSlideTrait	{ get { return m_smoothSlideTrait; } }

	//##############################################################################################

	void Awake()
	{
		slider = GetComponentInChildren<Slider>(true);
	}

	void Start()
	{
		// Retries the lookup if Awake found no slider; while slider stays null, StartListenKeys
		// logs an error and returns.
		if (!slider)
			slider = GetComponentInChildren<Slider>(true);
	}

	//##############################################################################################

	public void AddSmoothSlideTrait(System.Func<float> getter, System.Action<float> setter)
	{
		m_smoothSlideTrait = new UISmoothSlideTrait(getter, setter);
	}

	//##############################################################################################

	public void StartListenKeys(ActionType actionLeft = ActionType.NavLeft, ActionType actionRight = ActionType.NavRight, bool multiplyInputs = false)
	{
		if (slider == null)
		{
			GameLog.Print(AlertLevel.Error, "UI", "UISliderChangerContext.StartListenKeys - slider == null");
			return;
		}

		if (m_smoothSlideTrait == null) m_smoothSlideTrait = new UISmoothSlideTrait(() => slider.normalizedValue, (value) => slider.normalizedValue = value);
		// Unless multiInputMode is set, only the active instance reacts to input, so this call
		// takes input away from any other slider.
		UISmoothSlideTrait.activeInstance = m_smoothSlideTrait;

		m_smoothSlideTrait.actionLeft = actionLeft;
		m_smoothSlideTrait.actionRight = actionRight;
		m_smoothSlideTrait.multiInputMode = multiplyInputs;
		// Integer sliders move only on presses and releases, not on the smooth hold ramp.
		m_smoothSlideTrait.useSmooth = !slider.wholeNumbers;// if no whole numbers, use smooth movement
	}

	//##############################################################################################

	//##############################################################################################

	public void Update()
	{
		// The trait is null until StartListenKeys or AddSmoothSlideTrait runs, so nothing happens
		// before then.
		m_smoothSlideTrait?.FixedUpdate();
	}
}
