/*
 * Modal wait dialog. Show pushes at most one instance onto an owner and fills its title and text,
 * and Close hides it. OnEscape returns false, and the cancel button is bound to a handler that
 * does nothing.
 */
using Binding;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[GameHotkeyBlocker(true)]
public class UIWaitDialogContext : UIBaseDialogContext
{
	protected override void OnActivate()
	{
		base.OnActivate();
		this.BringForwardByDepth();
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
	}

	/// <summary>
	/// Gives the cancel input a handler with no effect while this dialog is active.
	/// </summary>
	[GameHotkey(GameInput.ActionType.NavCancelBtnB, false, false)]
	private void Empty()
	{
	}

	protected override bool OnEscape()
	{
		return false;
	}

	public static void ShowPleaseWait(ContextOwner owner)
	{
		UIWaitDialogContext.Show(owner, LocalizationKeys.please_wait.Localized(), null);
	}

	public static void Show(ContextOwner owner, string title = null, string text = null)
	{
		if (owner == null)
		{
			UIUtils.LogNullReference("UIWaitDialogContext.Show", "owner");
		}
		else
		{
			bool flag2 = owner.IsActive<UIWaitDialogContext>();
			// A second Show while one is active is ignored, so its title and text are not applied.
			if (!flag2)
			{
				UIWaitDialogContext uiwaitDialogContext = owner.Push<UIWaitDialogContext>();
				// An empty or null title falls back to the localized please-wait text.
				if (string.IsNullOrEmpty(title))
				{
					title = LocalizationKeys.please_wait.Localized();
				}
				uiwaitDialogContext.title.value = title;
				uiwaitDialogContext.text.value = text;
			}
		}
	}

	public static void Close(ContextOwner owner)
	{
		if (owner == null)
		{
			UIUtils.LogNullReference("UIWaitDialogContext.Close", "owner");
		}
		else
		{
			if (owner.IsActive<UIWaitDialogContext>())
			{
				owner.Hide<UIWaitDialogContext>();
			}
		}
	}

	public static bool IsShow(ContextOwner owner)
	{
		return owner.IsActive<UIWaitDialogContext>();
	}

	public readonly StringProperty text = new StringProperty();
}
