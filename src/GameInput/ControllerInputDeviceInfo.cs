/*
 * Binds one controller element, a button or an axis, to a game action and turns its per-frame
 * reading into a value plus pressed and released edges. Update must run once per frame before the
 * query methods or Apply, because the press edges compare the current reading with the one stored
 * on the previous Update. Apply then folds the element into a GameInput.Action: buttons add to its
 * value, axes overwrite it, and both OR in their edges. Element identity goes through an optional
 * ActionElementResources entry and falls back to name comparison through InputManager.
 */
using GameInput;
using Rewired;
using UnityEngine;
using SimpleJSON;

namespace GameInput
{
	public abstract class BindElement
	{
		[JsonIgnore]
		public ControllerMetaInfo deviceInfo;
		[JsonIgnore]
		public ActionElementResources.ElementActionResource elementActionResource;
		public abstract float GetValueAsFloat();

		public abstract float GetRAWValueAsFloat();

		public abstract bool IsHold();

		public abstract bool IsPressed();

		public abstract bool IsReleased();

		public abstract bool IsActive();

		public abstract void Update();

		public abstract void Apply(GameInput.Action action);

		public ActionType bindedAction { get; set; }
		public string elementName { get; set; }
		[JsonIgnore]
		public string elementId
		{
			get
			{
				return elementActionResource == null ? elementName : elementActionResource.NameBinding;
			}
		}

		public override string ToString()
		{
			// Without a resource, placeholder {2} shows elementId, which then equals elementName,
			// and {3} shows ".".
			return string.Format("{0} ({2},{3}) -> {1}", elementName, bindedAction, elementActionResource != null ? elementActionResource.NameBinding : elementId, elementActionResource != null ? elementActionResource.AltNameBinding : ".");
		}

		public bool IsBindElementName(string otherElementName)
		{
			if (elementActionResource != null)
			{
				return elementActionResource.IsBinding(otherElementName);
			}
			else
			{
				return InputManager.CompareControlElementName(elementName, otherElementName);
			}
		}

		public void UpdateElementActionResource()
		{
			// Resolves from the current elementName, so call it again after elementName changes,
			// or elementId and IsBindElementName keep using the old resource.
			elementActionResource = ActionElementResources.instance.FindElement(elementName);
		}

		public bool IsSystemAction()
		{
			return GameInput.Action.IsSystemAction(bindedAction);
		}

		/// <summary>
		/// A match needs the same deviceInfo reference, and the name check runs both ways because
		/// each side may match only through its own resource's binding names.
		/// </summary>
		public virtual bool IsEqualElement(BindElement element)
		{
			if (element == null)
				return false;
			
			if (deviceInfo != element.deviceInfo)
				return false;

			if (IsBindElementName(element.elementName))
				return true;

			if (element.IsBindElementName(elementName))
				return true;

			return false;
		}

		/// <summary>
		/// Subclasses override this and silently ignore an element of the other kind.
		/// </summary>
		public virtual void Assign(BindElement action) {
			throw new System.Exception("InputElement: assign operation for the base classes not allowed!");
		}
	}

	public class BindButtonElement : BindElement
	{
		float m_value;
		bool m_isPressed;
		bool m_isPrevPressed;
		[JsonIgnore]
		public Rewired.Controller.Button inputButton { get; set; }
		public BindButtonType bindType = BindButtonType.Positive;

		public BindButtonElement(string button, ActionType bindedAction, BindButtonType bindType = BindButtonType.Positive)
		{
			this.inputButton = null;
			this.elementName = button;
			this.bindedAction = bindedAction;
			this.bindType = bindType;
		}

		public BindButtonElement() { }

		public override float GetValueAsFloat()
		{
			return m_value;
		}

		public override float GetRAWValueAsFloat()
		{
			return m_value;
		}

		public override bool IsPressed()
		{
			// True only on the Update where the button went down; IsHold stays true for as long as
			// it is held.
			return m_isPressed && !m_isPrevPressed;
		}

		public override bool IsHold()
		{
			return m_isPressed;
		}

		public override bool IsReleased()
		{
			return !m_isPressed && m_isPrevPressed;
		}

		public override bool IsActive()
		{
			// True on either edge, pressing or releasing.
			return m_isPressed != m_isPrevPressed;
		}

		public override void Update()
		{
			m_isPrevPressed = m_isPressed;
			// Both constructors leave inputButton null, so it must be set before the first Update.
			m_isPressed = inputButton.value;
			// A Negative button yields -1 while held, so a Positive and a Negative button applied
			// to one action cancel to 0 when both are held.
			m_value = inputButton.value ? (bindType == BindButtonType.Positive ? 1 : -1) : 0;
		}

		public override void Apply(GameInput.Action action)
		{
			// Adds rather than assigns, so several buttons bound to one action sum their values.
			action.value += m_value;
			action.pressed |= IsPressed();
			action.released |= IsReleased();
		}

		public override bool IsEqualElement(BindElement action)
		{
			return (action as BindButtonElement) != null && base.IsEqualElement(action);
		}

		/// <summary>
		/// Copies only the element identity; bindedAction, bindType and the press state stay as
		/// they were.
		/// </summary>
		public override void Assign(BindElement action)
		{
			if (action is BindButtonElement inputBindButton)
			{
				elementName = inputBindButton.elementName;
				elementActionResource = inputBindButton.elementActionResource;
				deviceInfo = inputBindButton.deviceInfo;
			} 
		}
	}

	public class BindAxisElement : BindElement
	{
		float m_value;
		float m_slideValue = 0f;
		bool m_isPressed;
		bool m_isPrevPressed;
		[JsonIgnore]
		public Rewired.Controller.Axis inputAxis { get; set; }
		public bool enabled { get; set; }
		public bool invert { get; set; }
		public float minValue { get; set; }
		public float maxValue { get; set; }

		public BindAxisElement(string axis, float min, float max, bool invert, ActionType bindedAction)
		{
			inputAxis = null;
			this.elementName = axis;
			this.invert = invert;
			this.minValue = min;
			this.maxValue = max;
			this.bindedAction = bindedAction;
			this.enabled = true;
		}

		public BindAxisElement()
		{
			invert = false;
			enabled = true;
		}

		public override float GetValueAsFloat()
		{
			return m_value;
		}

		public override float GetRAWValueAsFloat()
		{
			return inputAxis.value;
		}

		public override bool IsHold()
		{
			return m_isPressed;
		}

		public override bool IsPressed()
		{
			return m_isPressed && !m_isPrevPressed;
		}

		public override bool IsReleased()
		{
			return !m_isPressed && m_isPrevPressed;
		}

		public override bool IsActive()
		{
			// Active only when Rewired reports the axis changed at the current unscaled time, and
			// as a side effect m_slideValue snaps to the raw value.
			var result = inputAxis.lastTimeValueChanged == Rewired.ReInput.time.unscaledTime;
			if (result) 
			{
				m_slideValue = inputAxis.value;
			}
			return result;
		}

		public override void Update()
		{
			float value = inputAxis.value;
			// Moves m_slideValue toward the raw value by at most 0.12 per second.
			m_slideValue = Mathf.MoveTowards(m_slideValue, value, 0.12f * Time.deltaTime);
			
			// Mouse axes integrate instead of mapping: with range -1..1, a raw value of 1 and
			// deltaTime 0.5, m_value rises by 0.5, capped at 1. This branch returns before the
			// press thresholds, so press state never changes for mouse axes.
			if (deviceInfo.type == Rewired.ControllerType.Mouse)
			{			
				float limitedValue;
				if (minValue < maxValue)
				{
					limitedValue = Mathf.Clamp(value, minValue, maxValue);
					m_value = Mathf.Clamp01(m_value + limitedValue * Time.deltaTime);
				}
				else 
				{
					limitedValue = Mathf.Clamp(value, maxValue, minValue);
					m_value = Mathf.Clamp01(m_value + limitedValue * Time.deltaTime);
				}

				return; 
			}

			var V = value;
			if (IsSystemAction())
			{
				V = inputAxis.value;
			}

			float clamped;
			// minValue and maxValue may come in either order, so the clamp bounds are sorted
			// first.
			if (minValue < maxValue) 
			{
				clamped = Mathf.Clamp(V, minValue, maxValue);
			}
			else 
			{
				clamped = Mathf.Clamp(V, maxValue, minValue);
			}

			float dist = Mathf.Abs(maxValue - minValue);
			// Distance is measured from minValue, so with min -1 and max 1 a raw 0.5 gives 1.5 / 2
			// = 0.75, while with min 1 and max -1 the same raw value gives 0.25, reversing the
			// axis. A zero-width range always gives 0.
			float delta = dist > 0 ? Mathf.Abs(clamped - minValue) / dist : 0;
			m_value = Mathf.Clamp01(invert ? (1.0f - delta) : delta);
			
			m_isPrevPressed = m_isPressed;
			// Hysteresis: pressed above 0.8, released below 0.6 and unchanged in between, so
			// jitter around a single threshold does not toggle the press.
			if (m_value > 0.8f)
			{
				m_isPressed = true;
			}

			if (m_value < 0.6f)
			{
				m_isPressed = false;
			}
		}

		public override void Apply(GameInput.Action action)
		{
			float actionValue;
			if (action.valueType == ActionValueType.Dual)
			{
				// Dual actions map 0..1 onto -1..1, so 0.75 becomes 0.5.
				actionValue = 2.0f * m_value - 1;
			}
			else
			{
				actionValue = m_value;
			}
			// Unlike the button Apply, this overwrites action.value, so the last axis applied to
			// an action wins.
			action.value = (action.signalCurveAffector == null) ? actionValue : action.signalCurveAffector(actionValue);
			action.pressed = action.pressed || IsPressed();
			action.released = action.released || IsReleased();
		}

		public float GetCurvedValue(GameInput.Action action)
		{
			if (action.valueType == ActionValueType.Dual)
			{
				if (action.signalCurveAffector != null)
					return 0.5f * (action.signalCurveAffector(2.0f * m_value - 1) + 1.0f);

				return m_value;
			}

			if (action.signalCurveAffector != null)
				return action.signalCurveAffector(m_value);

			return m_value;
		}

		/// <summary>
		/// Axis elements never compare equal, not even to themselves.
		/// </summary>
		public override bool IsEqualElement(BindElement action)
		{
			return false;
		}

		public override void Assign(BindElement action)
		{
			if (action is BindAxisElement bindAxis)
			{
				elementName = bindAxis.elementName;
				elementActionResource = bindAxis.elementActionResource;
				deviceInfo = bindAxis.deviceInfo;
			}
		}
	}
}
