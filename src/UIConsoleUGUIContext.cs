/*
 * Shows the game console as a UI context with a command line that is kept focused and holds the
 * input lock every frame. The history view is rebuilt from GameConsole's display lines whenever
 * its display generation changes. Tab, Up and Down hand completion and history to GameConsole,
 * Enter submits trimmed text, and holding PageUp or PageDown scrolls with rising speed. Text
 * starting with '>' filters the history to lines containing the rest and bolds the matches.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[GameHotkeyBlocker(true)]
public class UIConsoleUGUIContext : Binding.Base.BaseBindingBehaviourTarget
{
	private void Awake()
	{
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		base.BringForwardByDepth();
		// When the console is disallowed, activation deactivates the object right after bringing
		// it forward.
		if (!UIConsoleUGUIContext.m_canShowDebugConsole)
		{
			base.gameObject.SetActive(UIConsoleUGUIContext.m_canShowDebugConsole);
		}
	}

	/// <summary>
	/// A null owner is logged and ignored. An active instance is hidden; otherwise one is pushed
	/// with an empty command line, its scroll position at 0 and the input focused.
	/// </summary>
	public static void Toggle(ContextOwner owner)
	{
		if (owner == null)
		{
			GameLog.Print(AlertLevel.Error, "UIConsoleContext", "Toggle(owner == null)", null);
			return;
		}
		if (!UIConsoleUGUIContext.m_canShowDebugConsole)
		{
			return;
		}
		UIConsoleUGUIContext uiconsoleUGUIContext = owner.Get<UIConsoleUGUIContext>();
		if (uiconsoleUGUIContext && uiconsoleUGUIContext.isActive)
		{
			uiconsoleUGUIContext.Hide();
			return;
		}
		UIConsoleUGUIContext uiconsoleUGUIContext2 = owner.Push<UIConsoleUGUIContext>();
		uiconsoleUGUIContext2.m_commandLine.text = string.Empty;
		uiconsoleUGUIContext2.m_scrollRect.verticalNormalizedPosition = 0f;
		uiconsoleUGUIContext2.SetFocusInput();
	}

	[GameHotkey(GameInput.ActionType.MenuLayerSeparator, false, false)]
	public void Empty()
	{
	}

	protected override bool OnEscape()
	{
		this.Hide();
		return true;
	}

	private void ResetCaret()
	{
		this.m_commandLine.MoveTextEnd(false);
	}

	private void SetFocusInput()
	{
		this.m_commandLine.ActivateInputField();
		this.ResetCaret();
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			this.m_commandLine.text = GameConsole.TabPressed(this.m_commandLine.text);
			this.ResetCaret();
		}
		if (Input.GetKeyDown(KeyCode.UpArrow))
		{
			this.m_commandLine.text = GameConsole.UpPressed();
			this.ResetCaret();
		}
		if (Input.GetKeyDown(KeyCode.DownArrow))
		{
			this.m_commandLine.text = GameConsole.DownPressed();
			this.ResetCaret();
		}
		if (Input.GetKey(KeyCode.PageUp))
		{
			this.ScrollLog(-1);
		}
		if (Input.GetKey(KeyCode.PageDown))
		{
			this.ScrollLog(1);
		}
		if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) && !string.IsNullOrEmpty(this.m_commandLine.text))
		{
			this.OnSubmit(this.m_commandLine.text);
		}
		if (GameInput.InputManager.GetLockedInputObject() != this.m_commandLine)
		{
			GameInput.InputManager.LockInput(this.m_commandLine);
		}
		if (!this.m_commandLine.isFocused)
		{
			this.SetFocusInput();
		}
		// A leading '>' makes the rest of the line a filter. Changing or clearing it sets
		// m_lastHistoryGeneration to 0, which forces a rebuild whenever displayGeneration is
		// nonzero.
		if (this.m_commandLine.text.Length > 0 && this.m_commandLine.text[0] == '>')
		{
			string commandLinetText = this.m_commandLine.text.Substring(1);
			if (commandLinetText != this.m_activeFilter)
			{
				this.m_activeFilter = commandLinetText;
				this.m_lastHistoryGeneration = 0;
			}
		}
		else if (this.m_activeFilter.Length > 0)
		{
			this.m_activeFilter = string.Empty;
			this.m_lastHistoryGeneration = 0;
		}
		if (this.m_lastHistoryGeneration != GameConsole.displayGeneration)
		{
			this.m_lastHistoryGeneration = GameConsole.displayGeneration;
			this.m_histroyStringBuilder.Clear();
			for (int i = 0; i < GameConsole.display.Count; i++)
			{
				string text = GameConsole.display[i];
				int num = GameConsole.displayLineCounter[i];
				// A positive counter shows as a suffix such as "(3)".
				if (num > 0)
				{
					text += string.Format("({0})", num);
				}
				if (this.m_activeFilter.Length == 0)
				{
					this.m_histroyStringBuilder.AppendLine(text);
				}
				else if (text.Contains(this.m_activeFilter))
				{
					this.m_histroyStringBuilder.AppendLine(text.Replace(this.m_activeFilter, "<b>" + this.m_activeFilter + "</b>"));
				}
			}
			// Keeps only the last 16250 characters, dropping the oldest text from the start.
			if (this.m_histroyStringBuilder.Length > 16250)
			{
				this.m_histroyStringBuilder.Remove(0, this.m_histroyStringBuilder.Length - 16250);
			}
			// Drops the final character left by the last AppendLine.
			if (this.m_histroyStringBuilder.Length > 0)
			{
				this.m_histroyStringBuilder.Remove(this.m_histroyStringBuilder.Length - 1, 1);
			}
			this.m_textHistory.text = this.m_histroyStringBuilder.ToString();
			this.m_scrollRect.verticalNormalizedPosition = 0f;
		}
	}

	/// <summary>
	/// The step depends on how many lines exceed 10: with 60 lines it is 0.7/50 = 0.014, capped at
	/// 0.14. Calls within 0.5 s grow it by 10% each up to the cap, and a longer gap resets it. With
	/// 10 lines or fewer nothing scrolls.
	/// </summary>
	private void ScrollLog(int offset)
	{
		int num = GameConsole.display.Count - 10;
		if (num <= 0)
		{
			return;
		}
		float num2 = 0.7f / (float)num;
		float num3 = num2 * 10f;
		float unscaledTime = Time.unscaledTime;
		if (unscaledTime - this.m_lastScrollTime > 0.5f)
		{
			this.m_curScrollSpeed = num2;
		}
		else
		{
			this.m_curScrollSpeed *= 1.1f;
			if (this.m_curScrollSpeed > num3)
			{
				this.m_curScrollSpeed = num3;
			}
		}
		this.m_lastScrollTime = unscaledTime;
		this.m_scrollRect.verticalNormalizedPosition -= (float)offset * this.m_curScrollSpeed;
	}

	private void OnSubmit(string command)
	{
		GameConsole.UserCommand(command.Trim(), false);
		this.m_commandLine.text = string.Empty;
	}

	/// <summary>
	/// Releases the lock only if the command line still holds it.
	/// </summary>
	public void OnDisable()
	{
		if (GameInput.InputManager.GetLockedInputObject() == this.m_commandLine)
		{
			GameInput.InputManager.LockInput(null);
		}
	}

	[SerializeField]
	private TMP_InputField m_commandLine;

	[SerializeField]
	private Text m_textHistory;

	[SerializeField]
	private ScrollRect m_scrollRect;

	private StringBuilder m_histroyStringBuilder = new StringBuilder();

	/// <summary>
	/// Last GameConsole.displayGeneration rendered; a mismatch triggers a rebuild in Update.
	/// </summary>
	private int m_lastHistoryGeneration = -1;

	private float m_curScrollSpeed;

	private float m_lastScrollTime;

	private string m_activeFilter = string.Empty;

	/// <summary>
	/// Static gate checked by Toggle and OnActivate.
	/// </summary>
	private static bool m_canShowDebugConsole = true;
}
