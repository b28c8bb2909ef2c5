/*
 * Row of the input settings list, plus per-row bind state. BindData tracks one action's bind
 * element, axis range and inversion, and a navigation index over the row's sub-controls. The
 * controller copies the item's title, element name and sprite into bindings and flags mouse and
 * axis binds. It forwards poll, calibration, clear and axis requests to the item, and a double
 * click starts polling.
 */
using System;
using Binding;
using Binding.Base;
using Binding.Components;
using UnityEngine;
using UnityEngine.EventSystems;

[Serializable]
public class BindData
{
	public GameInput.Action action;

	public GameInput.BindElement baseElement;

	public GameInput.BindButtonElement elementButton;

	public GameInput.BindAxisElement elementAxis;

	public bool invert;

	public float minAxis;

	public float maxAxis;

	public float currentAxis;

	public float currentNormalizedAxis;

	public bool calibrationMode;

	public bool setPropsMode;

	public int indexNavigate = -1;

	public void UpdateAxisMinMax()
	{
		if (!setPropsMode && elementAxis != null)
		{
			// Stored min and max are scaled by 0.001 before reaching the axis element, so 500
			// becomes 0.5. Nothing changes while setPropsMode is on or when there is no axis
			// element.
			elementAxis.minValue = minAxis * 0.001f;
			elementAxis.maxValue = maxAxis * 0.001f;
		}
	}

	public void OnActionInvertAxisPressDown()
	{
		if (!setPropsMode && elementAxis != null)
		{
			invert = !invert;
			elementAxis.invert = invert;
		}
	}

	public bool NavigateDown()
	{
		// Axis binds have positions 0 to 2 and leave the row once the index passes 2; button binds
		// leave once it reaches 1. Starting from −1, a button bind leaves on the second step down
		// and an axis bind on the fourth.
		if (elementAxis != null)
		{
			indexNavigate = ++indexNavigate;
			if (indexNavigate > 2)
			{
				return true;
			}
		}
		else
		{
			indexNavigate = ++indexNavigate;
			if (indexNavigate >= 1)
			{
				return true;
			}
		}
		return false;
	}

	public bool NavigateUp()
	{
		// Returns true once the index drops below 0, which happens when moving up from the first
		// position.
		indexNavigate = --indexNavigate;
		return indexNavigate < 0;
	}
}
public class InputSettingsItemController : BaseItemController<InputSettingsListItem>
{
	public Property<string> title = new StringProperty();

	public Property<string> bindingName = new StringProperty();

	public Property<Sprite> bindingSprite = new SpriteProperty();

	public Property<int> selectedIndex = new IntProperty(-1);

	public Property<bool> mouseAdditional = new BoolProperty();

	public Property<bool> standaloneBuild = new BoolProperty();

	public Property<bool> showBindingSprite = new BoolProperty();

	public readonly Property<bool> isAxisBind = new BoolProperty();

	private SettingsInputList m_controllerInput;

	public SettingsInputList controllerInput
	{
		get
		{
			// The list owner is cast once and cached. An owner that is not a SettingsInputList
			// yields null, and the cast is retried on the next access.
			if (m_controllerInput == null && m_controller != null)
			{
				m_controllerInput = m_controller as SettingsInputList;
			}
			return m_controllerInput;
		}
	}

	private void Start()
	{
		Initialize();
		standaloneBuild.value = true;
	}

	public override void SetItem(InputSettingsListItem newItem)
	{
		base.SetItem(newItem);
		if (newItem == null)
		{
			return;
		}
		title.value = newItem.title;
		bindingName.value = newItem.GetElementName();
		Sprite spriteBindElement = ActionElementBinding.GetSpriteBindElement(newItem.GetElement());
		bindingSprite.value = spriteBindElement;
		showBindingSprite.value = spriteBindElement != null;
		mouseAdditional.value = m_item.context.controller.type == Rewired.ControllerType.Mouse;
		isAxisBind.value = m_item.bind?.elementAxis != null;
	}

	public void PollBind()
	{
		if (m_item != null)
		{
			if (controllerInput != null)
			{
				// The list selection moves to this row before polling starts.
				controllerInput.selectedIndex = index;
			}
			m_item.PollBind();
		}
	}

	public void ShowCalibration()
	{
		m_item?.ShowCalibration();
	}

	public void ClearBind()
	{
		m_item?.ClearBind();
	}

	public override void OnClick()
	{
		base.OnClick();
	}

	public override void OnDoubleClick()
	{
		base.OnDoubleClick();
		PollBind();
	}

	public void ShowAxis()
	{
		m_item?.ShowAxis();
	}
}
