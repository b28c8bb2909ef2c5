/*
 * Slider row for one dyno tuning parameter. Awake wires the slider, and the smooth-slide trait of
 * an optional child slider changer, to OnChangedValue. OnChangedValue writes the new value into
 * the view model and re-runs SetItem so the labels refresh. SetItem copies the model into the
 * bindings. While the row is selected, it also sets the changer's step as a fraction of the slider
 * range. Selecting the row starts listening for the L2/R2 navigation actions.
 */
using System.Collections.Generic;
using UnityEngine.UI;

public class DynoParamsItemView : BaseItemController<DynoParamsItemViewModel>
{
	public Slider sliderValue;

	public Binding.Base.Property<string> title = new Binding.StringProperty();

	public Binding.Base.Property<string> description = new Binding.StringProperty();

	public Binding.Base.Property<string> units = new Binding.StringProperty();

	public Binding.Base.Property<float> value = new Binding.FloatProperty();

	public Binding.Base.Property<string> outputValue = new Binding.StringProperty();

	public Binding.Base.Property<bool> isLocked = new Binding.BoolProperty();

	private UISliderChangerContext m_sliderChanger;

	private List<float> m_values;

	private void Awake()
	{
		if (sliderValue != null)
		{
			sliderValue.onValueChanged.AddListener(OnChangedValue);
		}
		m_sliderChanger = GetComponentInChildren<UISliderChangerContext>();
		if (m_sliderChanger != null && m_sliderChanger.slider != null)
		{
			m_sliderChanger.AddSmoothSlideTrait(() => m_sliderChanger.slider.value, OnChangedValue);
		}
		selected.OnValueChanged += OnChangedSelected;
	}

	private void OnChangedSelected()
	{
		if (selected.value)
		{
			StartListenerHotKeys();
		}
	}

	public override void SetItem(DynoParamsItemViewModel newItem)
	{
		base.SetItem(newItem);
		if (newItem == null)
		{
			return;
		}
		value.value = newItem.value;
		outputValue.value = newItem.outputValue;
		if (sliderValue != null)
		{
			sliderValue.value = newItem.value;
		}
		title.value = newItem.title;
		description.value = newItem.description;
		units.value = newItem.units;
		isLocked.value = newItem.isLocked;
		if (selected.value && m_sliderChanger != null)
		{
			// The default step is 0.008. With a nonzero changer step, the step is
			// step/(last−first) after the multiplier: values 0..10, step 0.5 and multiplier 1 give
			// 0.05. With no step, a list of more than two values (or turbo_charged) moves one
			// value per press, so 5 values give 0.25. Otherwise the range is counted in F2
			// hundredths or F1 tenths, so a range of 2 with F2 gives 1/200.
			float value = 0.008f;
			m_values = newItem.controller?.changers[0]?.values;
			if (m_values != null && m_values.Count >= 2)
			{
				CarProfile.CarProfileChanger carProfileChanger = newItem.controller.changers[0];
				float num = m_values[0] * carProfileChanger.multiplier;
				float num2 = m_values[m_values.Count - 1] * carProfileChanger.multiplier;
				float num3 = carProfileChanger.step * carProfileChanger.multiplier;
				if (num3 != 0f)
				{
					float num4 = num2 - num;
					value = num3 / num4;
				}
				else if (m_values.Count > 2 || newItem.controller.name == "turbo_charged")
				{
					value = 1f / (float)(m_values.Count - 1);
				}
				else
				{
					float num5 = num2 - num;
					if (carProfileChanger.parameter.format == "F2")
					{
						num5 *= 100f;
					}
					else if (carProfileChanger.parameter.format == "F1")
					{
						num5 *= 10f;
					}
					value = 1f / num5;
				}
			}
			if (m_sliderChanger.smoothSlideTrait != null)
			{
				m_sliderChanger.smoothSlideTrait.step = value;
			}
		}
	}

	public void StartListenerHotKeys()
	{
		m_sliderChanger?.StartListenKeys(GameInput.ActionType.NavAdditionalPrevBtnL2, GameInput.ActionType.NavAdditionalNextBtnR2);
	}

	public override void OnClick()
	{
		m_item?.OnClick();
	}

	public override void OnUpMouse()
	{
		m_item?.OnUpMouse();
	}

	public void OnChangedValue(float newValue)
	{
		if (m_item != null && sliderValue != null)
		{
			m_item.value = newValue;
			// Re-running SetItem shows the outputValue that the model's value setter just
			// recomputed.
			SetItem(m_item);
		}
	}
}
