/*
 * Base for game states that own a UI context stack: each entry builds a ContextOwner over a scene
 * UI root, forwards pause and resume to it, and clears it on exit or before a level load. Each
 * frame Escape goes to static handlers first, then to the contexts, then to the state itself.
 */
using UnityEngine;
using DI;
using System;
using GameInput;

public abstract class BaseGameState : BaseState
{
    /// <summary>
    /// Shared by all states. With several subscribers only the last one's return value counts, and
    /// true stops the state's own Escape handling.
    /// </summary>
    public static Func<bool> escapeHandlers;

    [Dependency]
    protected GameManager m_gameManager;
    public GameManager gameManager
    {
        get { return m_gameManager; } 
    }

    public ContextOwner contextOwner { get; private set; }

    public Transform uguiRoot;

    /// <summary>
    /// Takes the first Canvas found whose transform is named Root and returns its child named
    /// Contexts, or the canvas itself when no such child exists. Returns null when no Root canvas
    /// is found.
    /// </summary>
    private Transform FindUGUIRoot()
    {
        Canvas[] roots = FindObjectsOfType<Canvas>();

        foreach (Canvas canvas in roots)
        {
            if (canvas.transform.name == "Root")
            {
                if (canvas.transform.childCount > 0)
                {
                    for (int i = 0; i < canvas.transform.childCount; i++)
                    {
                        Transform child = canvas.transform.GetChild(i);
                        if (child.name == "Contexts")
                            return child;
                    }

                }
                return canvas.transform;
            }
        }

        return null;
    }

    /// <summary>
    /// A uguiRoot assigned beforehand takes precedence over the scene search, and every entry
    /// replaces the previous ContextOwner with a new one.
    /// </summary>
    private void CreateContextOwner()
    {
        if(uguiRoot == null)
        {
            uguiRoot = FindUGUIRoot();
            if(uguiRoot == null)
            {
              throw new InvalidOperationException("No UIRoot in the scene. Halting UI initialization");
            }
        }
        contextOwner = new ContextOwner(uguiRoot);
    }

    public bool clearUiBySceneNewSceneLoad = true;
    protected bool m_clearAllContextOnExit = true;

    public override void OnEnter()
    {
        base.OnEnter();
        CreateContextOwner();

        if (clearUiBySceneNewSceneLoad)
        {
            States.onAboutToLoadLevel += OnAboutToLoadLevel;
        }
    }

    public override void OnExit()
    {
        // Reads the same flag as OnEnter to decide whether to unsubscribe.
        if (clearUiBySceneNewSceneLoad)
        {
            States.onAboutToLoadLevel -= OnAboutToLoadLevel;
        }

        // Subclasses can clear m_clearAllContextOnExit to leave their contexts in place when the
        // state exits.
        if (m_clearAllContextOnExit)
            contextOwner.ClearAll(true);
        base.OnExit();
    }

    public override void OnResume()
    {
        base.OnResume();

        contextOwner.HandleResume();
    }

    public override void OnPaused()
    {
        base.OnPaused();

        contextOwner.HandlePause();
    }

    public override void OnInit()
    {
        base.OnInit();
        // m_gameManager is never assigned in this class, so gameManager relies on this injection.
        DependencyInjector.MakeDependenciesInjected(this);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (Input.GetKeyDown(KeyCode.BackQuote)) // the console key (~)
            UIConsoleUGUIContext.Toggle(contextOwner);
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if(escapeHandlers != null)
            {
                if(escapeHandlers.Invoke())
                {
                    return;
                }
            }
            OnProcessEscape();
        }
    }

    void ShowExitDialog()
    {
        // An open dialog context blocks a second exit prompt. The empty callback sits beside the
        // Cancel label and Application.Quit beside the Ok label.
        if (contextOwner.IsActive<UIBaseDialogContext>())
                    return;

                UIMessageBox.ShowQuestion(LocalizationKeys.exit_question.Localized(), 
                () =>
                {

                }, LocalizationKeys.Cancel.Localized(), Application.Quit,
                  LocalizationKeys.Ok.Localized());
    }

    protected virtual void OnProcessEscape()
    {
        // Contexts get Escape first. Only when none consumes it does a popup state pop itself, or
        // a non-popup state show the exit prompt when IsEndContext is true.
        if (contextOwner.HandleEscape() == false)
        {
            if (isPopupState)
            {
                States.Pop();
            }
            else if(contextOwner.IsEndContext())
            {
                ShowExitDialog();
            }
        }
    }

    void OnAboutToLoadLevel()
    {
        if (contextOwner != null)
        {
            contextOwner.ClearAll(false);
        }
    }
}
