/*
 * Wraps a text input field in a dialog context that focuses the field when activated and filters
 * left/right navigation while the player types. OnActivate caches the input manager and the event
 * data that SetFocusInputField and both navigation overrides use, so those calls are meant to run
 * after activation.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[GameHotkeyBlocker(true)]
[RaycastBlocker(true)]
public class UIInputDialogContext : UIBaseDialogContext
{
	[SerializeField]
	private TMP_InputField m_input;

	[SerializeField]
	private TMP_Text m_placeholder;

	private BaseEventData m_baseEventData;

	/// <summary>
	/// Element ids of keys that also type letters; a navigation bind whose element id appears
	/// within this string is left to the text field.
	/// </summary>
	private const string textBindsNav = "AWSD";

	private GameInput.InputManager m_inputManager;

	public TMP_InputField input => m_input;

	public string text
	{
		get
		{
			return m_input.text;
		}
		set
		{
			m_input.text = value;
		}
	}

	public string placeHolder
	{
		get
		{
			return m_placeholder.text;
		}
		set
		{
			// Null is ignored, so the placeholder keeps its previous text.
			if (value != null)
			{
				m_placeholder.text = value;
			}
		}
	}

	public InputField.ContentType contentType
	{
		get
		{
			// The cast maps between the two enums by underlying value, so members correspond by
			// their numeric position.
			return (InputField.ContentType)input.contentType;
		}
		set
		{
			input.contentType = (TMP_InputField.ContentType)value;
		}
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		m_inputManager = GameInput.InputManager.instance;
		m_baseEventData = new BaseEventData(EventSystem.current);
		if ((bool)input)
		{
			input.OnSelect(m_baseEventData);
			// Each activation puts the inherited navigation index back to 0.
			indexNavigation.value = 0;
		}
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
	}

	public void SetFocusInputField()
	{
		input.OnSelect(m_baseEventData);
	}

	public override void NavigateLeft()
	{
		// Navigation is forwarded only while the field has focus and the active NavLeft bind is
		// not one of the typing keys, so pressing A inside the text stays with the field.
		if ((bool)input && m_inputManager != null && input.isFocused)
		{
			GameInput.BindElement actionActiveBind = m_inputManager.GetActionActiveBind(GameInput.ActionType.NavLeft);
			if (actionActiveBind != null && !textBindsNav.Contains(actionActiveBind.elementId))
			{
				base.NavigateLeft();
			}
		}
	}

	public override void NavigateRight()
	{
		// Same filter as NavigateLeft, checked against the NavRight bind.
		if ((bool)input && m_inputManager != null && input.isFocused)
		{
			GameInput.BindElement actionActiveBind = m_inputManager.GetActionActiveBind(GameInput.ActionType.NavRight);
			if (actionActiveBind != null && !textBindsNav.Contains(actionActiveBind.elementId))
			{
				base.NavigateRight();
			}
		}
	}
}
