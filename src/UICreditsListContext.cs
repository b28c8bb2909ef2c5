/*
 * Auto-scrolls a credits list by moving the scroll view's normalized position down from 1.13 each
 * frame and snapping it back to the start once it leaves the range from -0.14 to 1.16. Holding up
 * speeds the scroll threefold, and holding down reverses it at three times the speed.
 */
using UnityEngine.UI;
using UnityEngine;

[RaycastBlocker(true)]
[GameHotkeyBlocker(true)]
public class UICreditsListContext : Binding.Base.BaseBindingBehaviourTarget
{
	/// <summary>
	/// This starts slightly above 1, the scroll view's top, so the list begins a little past its
	/// top edge.
	/// </summary>
	private const float START_SCROLL_POSITION = 1.13f;

	[SerializeField]
	private ScrollRect m_scrollView;
	private float m_speed;
	[SerializeField]
	private float m_speedScroll = 1f;
	private float m_coeff = 1;


	protected override void OnActivate()
	{
		base.OnActivate();

		RefreshScroll();

		ShowTopPanel(ETopPanelState.Title, LocalizationKeys.credits.Localized());
		ShowBottomPanel(new ActionHintData[]
		{
			new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = NavCancel },
		});
	}

	private void Update()
	{
		ProcessHoldNavBtn(GameInput.ActionType.NavUp);
		ProcessHoldNavBtn(GameInput.ActionType.NavDown, true);

		// Unscaled time is used whenever the time scale is below 1, so the credits keep moving
		// while the game is slowed or paused.
		float deltaTime = Time.timeScale < 1 ? Time.unscaledDeltaTime : Time.deltaTime;
		m_speed += deltaTime * m_speedScroll * m_coeff;
		// With the default speed of 1 and a factor of 1, the position is 0.13 after one second and
		// drops below -0.14 after about 1.27 seconds, which triggers a reset.
		m_scrollView.verticalNormalizedPosition = START_SCROLL_POSITION - m_speed;

		// Holding down makes m_speed shrink, so the position rises past 1.16 once m_speed drops
		// below -0.03 and then snaps back to 1.13.
		if (m_scrollView.verticalNormalizedPosition < -0.14f || m_scrollView.verticalNormalizedPosition > 1.16f)
		{
			RefreshScroll();
		}
	}

	public void NavCancel()
	{
		Hide();

		// When closed from the garage, control returns to the main menu's settings view.
		if (States.mainCurrent is GarageGUIState garage)
		{
			var _settings = garage.contextOwner.Get<UIMainMenuContext>();
			if (_settings != null)
			{
				_settings.OnSwitchToSettings();
			}
		}
	}

	private void ProcessHoldNavBtn(GameInput.ActionType actionType, bool oppositeDirection = false)
	{
		if (GameInput.InputManager.instance.IsActionPressed(actionType))
		{
			// The factor set on press stays in effect until the release check restores it to 1.
			m_coeff = oppositeDirection ? -3 : 3;
		}

		if (GameInput.InputManager.instance.IsActionReleased(actionType))
		{
			m_coeff = 1;
		}
	}

	private void RefreshScroll()
	{
		m_scrollView.verticalNormalizedPosition = START_SCROLL_POSITION;
		m_speed = 0f;
	}
}
