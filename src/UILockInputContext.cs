/*
 * Shows a context that blocks game input while active and releases the lock on deactivation.
 * SetLock and DisableLock are static entry points that push or hide the context through one
 * remembered owner. A watchdog started on activation shows an unknown-error message and hides the
 * context after 20 seconds of real time. That timer restarts while a system overlay is shown or
 * the application lacks focus.
 */
using System.Collections;
using UnityEngine;

public class UILockInputContext : BaseContext
{
	/// <summary>
	/// Shared by all callers; each SetLock call replaces it, and a null owner makes DisableLock do
	/// nothing.
	/// </summary>
	private static ContextOwner m_owner;

	private const float DELAY_TO_SAFE_CLOSE = 20f;

	private Coroutine m_autoCloseCoroutine;
	
	protected override void OnActivate()
	{
		base.OnActivate();
		GameInput.InputManager.LockInput(this);
		m_autoCloseCoroutine = StartCoroutine(SafeAutoClose());
	}

	private IEnumerator SafeAutoClose()
	{
		// Unscaled time keeps the watchdog running while the game is paused or time-scaled.
		float timeToClose = Time.unscaledTime + DELAY_TO_SAFE_CLOSE;
		while (Time.unscaledTime < timeToClose)
		{
			// Polled about every 0.3 s; each poll during a system overlay or lost focus moves the
			// deadline 20 s ahead again.
			yield return new WaitForSecondsRealtime(0.3f);
			if (GameOverlay.Overlay.instance.IsSystemOverlayShowed() || !KeepAliveManager.FocusStatus)
			{
				timeToClose = Time.unscaledTime + DELAY_TO_SAFE_CLOSE;
			}
		}
		GUICommonGodVoice.ShowText(LocalizationKeys.unknown_error.Localized());
		DisableLock();
	}
	
	protected override void OnDeactivate()
	{
		// Passing null releases the lock taken in OnActivate.
		GameInput.InputManager.LockInput(null);
		if (m_autoCloseCoroutine != null)
		{
			StopCoroutine(m_autoCloseCoroutine);
			m_autoCloseCoroutine = null;
		}
		base.OnDeactivate();
	}

	public static void SetLock(ContextOwner owner)
	{
		m_owner = owner;
		// The owner is stored even when null, which clears any earlier one.
		if (m_owner != null)
		{
			UILockInputContext context = m_owner.Get<UILockInputContext>();
			// An instance that is already active is not pushed a second time; only a log message
			// is written.
			if (context != null && context.isActiveAndEnabled)
			{
				Debug.Log("UILockInputContext >>> can't show context, unable to retrieve UILockInputContext from owner");
			}
			else
			{
				m_owner.Push<UILockInputContext>();
			}
		}
		else
		{
			Debug.Log("UILockInputContext >>> unable to show, owner is null");
		}
	}

	public static void DisableLock()
	{
		UILockInputContext uILockInputContext = m_owner?.Get<UILockInputContext>();
		if (uILockInputContext != null && uILockInputContext.isActiveAndEnabled)
		{
			m_owner.Hide<UILockInputContext>();
		}
	}
}
