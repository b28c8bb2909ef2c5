/*
 * Adjusts a float through getter and setter delegates in response to left and right input actions,
 * clamped to minClamp..maxClamp. A release, or a NextValueChange or PrevValueChange request,
 * nudges the value by one step. Holding moves it continuously with a squared acceleration ramp.
 * The owner must call FixedUpdate every frame. It does nothing unless this is the static
 * activeInstance or multiInputMode is set, and it also does nothing while the top context is a
 * raycast-blocking dialog.
 */
using System;
using System.Linq;
using UnityEngine;
using GameInput;

public class UISmoothSlideTrait
{
	public static UISmoothSlideTrait activeInstance;
	public bool multiInputMode;

	public ActionType actionLeft = ActionType.NavLeft;
	public ActionType actionRight = ActionType.NavRight;

	public float minClamp = 0f;
	public float maxClamp = 1f;

	public float step = defaultStep;	
	public const float defaultStep = 0.008f;
	public float multiplier = 20.0f;
	public bool useSmooth = true;

	Func<float> m_get;	
	Action<float> m_set;

	float m_accelerate = 0f;

	bool m_locked = false;

	public UISmoothSlideTrait(Func<float> getter, Action<float> setter)
	{
		m_get = getter;
		m_set = setter;
		m_input = InputManager.instance;

		// Read once at construction; if the current state is not a BaseGameState, the dialog check
		// always passes.
		m_contextOwner = (States.current as BaseGameState)?.contextOwner;
	}

	void ClampAndSet(float v)
	{
		m_set(Mathf.Clamp(v,minClamp,maxClamp));
	}

	bool HasRaycastBlocker()
	{
		return m_contextOwner?.topContext != null && m_contextOwner.topContext.IsRaycastBlocker() && m_contextOwner.topContext is UIBaseDialogContext;
	}

	public void FixedUpdate()
	{
		if (!multiInputMode && activeInstance != this)
			return;

		if (HasRaycastBlocker())
			return;

		bool isNextPressed = m_input.IsActionPressed(actionRight);
		bool isPrevPressed = m_input.IsActionPressed(actionLeft);

		if (isNextPressed || isPrevPressed)
			m_locked = false;

		int valADD = 0;
		if (m_input.IsActionReleased(actionRight) || m_nextReleased)
		{
			m_nextReleased = false;
			valADD = 1;
		}

		if (m_input.IsActionReleased(actionLeft) || m_prevReleased)
		{
			m_prevReleased = false;
			// If both actions are released in the same frame, the left step wins.
			valADD = -1;
		}

		if (valADD != 0)
		{
			if (!m_locked)
				ClampAndSet(m_get() + valADD * step);
		}
		else
		{
			float factor = 0f;
			
			if (useSmooth)
			{
				if (m_input.IsActionHold(actionRight))
					factor = 1f;
				else if (m_input.IsActionHold(actionLeft))
					factor = -1f;
			}
			else
			{
				if (isNextPressed)
					factor = 1f;
				else if (isPrevPressed)
					factor = -1f;
			}

			if (factor != 0f)
			{
				float deltaTime = Time.unscaledDeltaTime;

				m_accelerate = Mathf.Clamp01(m_accelerate + deltaTime);
				// Once a hold passes 0.2 s of acceleration, the lock stops the release from adding
				// one more step on top of the smooth movement.
				m_locked = m_accelerate > 0.2f;

				// Example: after 0.5 s of holding, m_accelerate is 0.5 and val is 0.25 per second.
				// When maxClamp is above 1.01, step*multiplier (0.16 at defaults) is added so that
				// wide ranges move faster.
				float val = m_accelerate * m_accelerate;
				val = Math.Max(val, 0.1f * deltaTime);

				if (maxClamp-1 > 0.01f)
					ClampAndSet(m_get() + factor * deltaTime * (step * multiplier + val));
				else
					ClampAndSet(m_get() + factor * deltaTime * val);
			}
			else
				m_accelerate = 0f;
		}
	}

	bool m_nextReleased = false;
	bool m_prevReleased = false;

	InputManager m_input;
	ContextOwner m_contextOwner;

	public void NextValueChange()
	{
		m_nextReleased = true;
	}

	public void PrevValueChange()
	{
		m_prevReleased = true;
	}
}
