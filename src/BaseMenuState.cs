/*
 * Menu states freeze gameplay while shown, both on enter and on resume: they pause the game, pause
 * FX audio, disable player car control and optionally hide the main camera. Leaving or being
 * paused undoes this from the stored state.
 */
using UnityEngine;
using PelvaLix;
using DI;

[AddComponentMenu("")]
public abstract class BaseMenuState : BaseGameState
{
	/// <summary>
	/// Static, so one setting applies to every menu state.
	/// </summary>
	protected static bool m_pauseOnShow = true;

	[SerializeField]
	private bool m_disableMainCamera;

	private bool m_storedMainCameraEnabled;
	private Camera m_storedMainCamera;

	bool m_playerCarControlEnabled;

	public override void OnEnter()
	{
		base.OnEnter();

		OpenMenu();
	}

	public override void OnExit()
	{
		base.OnExit();

		CloseMenu();
	}

	public override void OnPaused()
	{
		base.OnPaused();

		CloseMenu();
	}

	public override void OnResume()
	{
		base.OnResume();

		OpenMenu();
	}

	void OpenMenu()
	{
		gameManager.SetGamePause(m_pauseOnShow);
		SoundController.instance.fxAudioPause = true;
		// Car control is remembered only when this call disables it, so CloseMenu re-enables only
		// what OpenMenu turned off. With no enabled car control, input FX are stopped instead.
		m_playerCarControlEnabled = false;

		if (PlayerCarControl.instance && PlayerCarControl.instance.enabled)
		{
			m_playerCarControlEnabled = true;
			PlayerCarControl.instance.enabled = false;
		}
		else
		{
			GameInput.InputManager.instance.StopAllInputFX();
		}

		if (Camera.main && m_disableMainCamera)
		{
			m_storedMainCamera = Camera.main;
			m_storedMainCameraEnabled = m_storedMainCamera.enabled;
			m_storedMainCamera.enabled = false;
		}
	}

	void CloseMenu()
	{
		// Unpauses unconditionally, whatever the pause state was before the menu opened.
		gameManager.SetGamePause(false);
		SoundController.instance.fxAudioPause = false;

		if (PlayerCarControl.instance && m_playerCarControlEnabled)
		{
			PlayerCarControl.instance.enabled = true;
		}
		else
		{
			GameInput.InputManager.instance.EnableAllInputFX();
		}

		if (m_storedMainCamera && m_disableMainCamera)
		{
			m_storedMainCamera.enabled = m_storedMainCameraEnabled;
			// Clearing the reference keeps a second close from restoring the camera again.
			m_storedMainCamera = null;
		}
	}
}
