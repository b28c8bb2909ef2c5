/// <summary>
/// View model for one dyno parameter backed by a car profile controller. Its value lives in the
/// context's profileInfoPreview.controllers map under the controller name, falling back to the
/// first changer's evaluated default. A null controller makes the row locked. While m_initialized
/// is false, the value setter only computes outputValue; afterwards it also writes the map and
/// calls ApplyChanges. Group or percent values are shown as whole percent (0.25 gives 25), boolean
/// parameters as yes/no split at 0.5, and other values as the evaluated value times the multiplier
/// in the parameter's format. Typed input reverses this, so 25 percent is stored as 0.25.
/// </summary>
public class DynoParamsItemViewModel : BaseListItem
{
	private UIDynostandContext m_context;

	private bool m_initialized;

	private float m_value;

	public int id { get; private set; }

	public int sort { get; private set; }

	public CarProfile.CarProfileController controller { get; private set; }

	public string title { get; private set; }

	public bool isLocked { get; private set; }

	public string units { get; private set; }

	public float value
	{
		get
		{
			return m_value;
		}
		set
		{
			m_value = value;
			if (controller == null)
			{
				return;
			}
			if (m_initialized)
			{
				SetControllerValue(controller, value);
			}
			outputValue = GetControllerOutputValue(controller);
			if (m_initialized)
			{
				m_value = value;
				m_context?.ApplyChanges();
			}
		}
	}

	public string outputValue { get; private set; }

	public string description { get; private set; }

	public DynoParamsItemViewModel(UIDynostandContext context, CarProfile.CarProfileController ctrl, int id, int sort)
	{
		m_context = context;
		controller = ctrl;
		this.id = id;
		this.sort = sort;
		if (ctrl != null)
		{
			title = GetControllerCaption(controller);
			description = GetControllerDescription(controller);
			units = GetControllerUnits(controller);
			value = GetControllerValue(controller);
		}
		else
		{
			isLocked = true;
		}
		m_initialized = true;
	}

	public override void OnClick()
	{
		m_context.OnClick(this);
	}

	public override void OnDoubleClick()
	{
		if (controller == null)
		{
			return;
		}
		UIMessageBox.ShowInputDialog(LocalizationKeys.dyno_input_value_text.LocalizedFormat(title, units), GetControllerOutputValue(controller), null, null, LocalizationKeys.Cancel.Localized(), delegate(string x)
		{
			if (!string.IsNullOrEmpty(x) && float.TryParse(x, out var result))
			{
				SetControllerOriginalValue(controller, result);
				value = GetControllerValue(controller);
				SetValue(value);
			}
		}, LocalizationKeys.Ok.Localized());
		m_context.UpdateLists();
	}

	public void OnUpMouse()
	{
	}

	public int CompareTo(DynoParamsItemViewModel other)
	{
		return sort.CompareTo(other.sort);
	}

	private void SetValue(float newValue)
	{
		SetControllerValue(controller, newValue);
		outputValue = GetControllerOutputValue(controller);
		m_context.ApplyChanges();
	}

	private string GetControllerCaption(CarProfile.CarProfileController profileController)
	{
		return LocalizationKeys.CarProfileParameterCaption.FormatLocalized(profileController.name);
	}

	private string GetControllerDescription(CarProfile.CarProfileController profileController)
	{
		if (profileController.type == CarProfile.CarProfileControllerType.Transmission && profileController.name.StartsWith("gearbox"))
		{
			return string.Empty;
		}
		return LocalizationKeys.car_profile_prm_description_.FormatLocalized(profileController.name);
	}

	private string GetControllerUnits(CarProfile.CarProfileController profileController)
	{
		if (profileController.isGroup || profileController.isPercent)
		{
			return "%";
		}
		if (profileController.changers[0].parameter.units != "none")
		{
			return LocalizationKeys.car_profile_prm_units_.FormatLocalized(profileController.changers[0].parameter.units);
		}
		return string.Empty;
	}

	private float GetControllerDefValue(CarProfile.CarProfileController profileController)
	{
		return profileController.changers[0].EvaluatePhase(profileController.changers[0].defaultValue);
	}

	private float GetControllerValue(CarProfile.CarProfileController profileController)
	{
		if (!m_context.profileInfoPreview.controllers.TryGetValue(profileController.name, out var value))
		{
			return GetControllerDefValue(profileController);
		}
		return value;
	}

	public void SetControllerValue(CarProfile.CarProfileController profileController, float newValue)
	{
		if (!m_context.profileInfoPreview.controllers.ContainsKey(profileController.name))
		{
			m_context.profileInfoPreview.controllers.Add(profileController.name, newValue);
		}
		else
		{
			m_context.profileInfoPreview.controllers[profileController.name] = newValue;
		}
	}

	private void SetControllerOriginalValue(CarProfile.CarProfileController profileController, float originalValue)
	{
		if (profileController.isGroup || profileController.isPercent)
		{
			SetControllerValue(profileController, originalValue * 0.01f);
		}
		else
		{
			SetControllerValue(controller, controller.changers[0].EvaluatePhase(originalValue / controller.changers[0].multiplier));
		}
	}

	public string GetControllerOutputValue(CarProfile.CarProfileController profileController)
	{
		if (profileController == null)
		{
			return string.Empty;
		}
		if (profileController.isGroup || profileController.isPercent)
		{
			return (GetControllerValue(profileController) * 100f).ToString("F0");
		}
		if (m_context.model.GetById<DB.Meta.CarProfile.CarProfileParameterMeta>(profileController.changers[0].parameterId).isBool)
		{
			if (!(GetControllerValue(profileController) > 0.5f))
			{
				return LocalizationKeys.car_profile_prm_units_no.Localized();
			}
			return LocalizationKeys.car_profile_prm_units_yes.Localized();
		}
		return (profileController.changers[0].EvaluateValue(GetControllerValue(profileController)) * profileController.changers[0].multiplier).ToString(profileController.changers[0].parameter.format);
	}
}
