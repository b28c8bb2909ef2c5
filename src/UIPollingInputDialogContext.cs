/*
 * Shows a modal prompt that waits for the player to press a controller element and binds it to the
 * input action of one settings list item. SetData fills the prompt and starts a coroutine that
 * keeps polling off for two frames, then counts down five real-time seconds into the bound
 * countdown and hides the dialog when time runs out. While polling is on, PollControllers reads
 * every newly pressed element and hands those from the binds context's controller to its TryBind.
 * The result either shows a busy message, clears it, or closes the dialog, and Escape cancels
 * through PollItem(null).
 */
using Binding;
using Binding.Base;
using GameInput;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RaycastBlocker]
[GameHotkeyBlockerAttribute]
public class UIPollingInputDialogContext : Binding.Base.BaseBindingBehaviourTarget
{
    readonly Property<string> actionText = new StringProperty();
    readonly Property<string> replaceText = new StringProperty();
    readonly Property<int> waitTime = new IntProperty();

    UIInputBindsSettingsContext m_bindsContext;
    InputSettingsListItem       m_itemPolling;

    public InputManager input { get; } = InputManager.instance;

    private bool isPolling = false;

    private const int m_maxWaitingSeconds = 5;
    private int waitingSeconds = 0;

    protected override void OnActivate()
    {
        base.OnActivate();

        replaceText.value = "";
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
    }
    /// <summary>
    /// FixedUpdate is not called while timeScale is zero, so when the game is paused polling is
    /// driven from Update instead.
    /// </summary>
    void Update()
    {
        if (Time.timeScale == 0.0f)
        {
            FixedUpdate();
        }
    }

    void FixedUpdate()
    {
        if(isPolling)
            PollControllers();
    }

    public void SetData(UIInputBindsSettingsContext bindsContext, InputSettingsListItem itemPolling)
    {
        m_bindsContext  = bindsContext;
        m_itemPolling   = itemPolling;

        if (itemPolling?.action != null)
        {
            string actionTypeName = itemPolling.action.actionType.ToString();

            // Dual actions have a negative and a positive half; the L or R suffix picks the
            // localized name for the half being bound.
            if (itemPolling.action.valueType == GameInput.ActionValueType.Dual)
            {
                actionTypeName += m_itemPolling.IsNegative() ? "L" : "R";
            }

            string localizedActionTypeName = LocalizationKeys.input_action_.AddLocalized(actionTypeName.ToLower()).ToUpper();
            actionText.value = LocalizationKeys.input_settings_textBinding.LocalizedFormat(localizedActionTypeName);
        }

        StartCoroutine(WaitPolling());
    }

    IEnumerator WaitPolling()
    {
        // Polling stays off until two frames have ended, so a press read before then never reaches
        // TryBind.
        isPolling = false;

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        isPolling = true;

        waitingSeconds = m_maxWaitingSeconds;
        // With the maximum of 5, waitTime shows 5, 4, 3, 2, 1, each for one unscaled second, so
        // the timeout still runs while the game is paused.
        while (waitingSeconds > 0)
        {
            waitTime.value = waitingSeconds;
            yield return new WaitForSecondsRealtime(1.0f);
            waitingSeconds--;
        }

        Hide();
    }

    GameInput.Action GetActionBind(ControllerPollingInfo pollInfo)
    {
        // The lookup yields null when the element has no bind or its bind is not a button bind,
        // and then no busy message is shown.
        var bind = input.GetBind(m_bindsContext.controller, pollInfo.elementType, pollInfo.elementIdentifierName, m_itemPolling.IsNegative()) as BindButtonElement;

        if (bind == null)
        {
            return null;
        }

        return InputManager.instance.GetActionInfo(bind.bindedAction);
    }

    void ClearReplaceText()
    {
        replaceText.value = "";
    }

    void SetReplaceText(ControllerPollingInfo pollinfo)
    {
        var actionBind = GetActionBind(pollinfo);

        if(actionBind != null)
        {
            string actionTypeName = actionBind.actionType.ToString();

            if (actionBind.valueType == GameInput.ActionValueType.Dual)
            {
                actionTypeName += m_itemPolling.IsNegative() ? "L" : "R";
            }

            string localizedActionTypeName = LocalizationKeys.input_action_.AddLocalized(actionTypeName.ToLower()).ToUpper();

            replaceText.value = LocalizationKeys.input_settings_element_busy.LocalizedFormat(localizedActionTypeName);
        }
    }

    private void PollControllers()
    {
        if (m_itemPolling == null || m_bindsContext == null)
        {
            return;
        }

        var pollingers = ReInput.controllers.polling.PollAllControllersForAllElementsDown();

        foreach (var pollInfo in pollingers)
        {
            if (pollInfo.controllerType == ControllerType.Mouse && (pollInfo.elementType == ControllerElementType.Axis || pollInfo.elementIndex <= 2))
            {
                continue; // guard for mouse position input and mouse buttons
            }

            if (pollInfo.success)
            {
                InputManager.PlayClickSound();

                if(pollInfo.elementIdentifierName == "ESC")
                {
                    m_bindsContext.PollItem(null);
                    Hide();
                    return;
                }

                // Presses from other controllers still play the click sound but are never bound.
                if (pollInfo.controller == m_bindsContext.controller)
                {
                    switch (m_bindsContext.TryBind(m_itemPolling, pollInfo))
                    {
                        // Busy means the element already drives another action, which the replace
                        // text names.
                        case BindState.Busy:
                            SetReplaceText(pollInfo);
                            break;
                        case BindState.Success:
                            ClearReplaceText();
                            // Stopping the countdown keeps it from calling Hide a second time
                            // after this one.
                            StopAllCoroutines();
                            Hide();
                            break;
                        case BindState.Failed:
                            ClearReplaceText();
                            break;
                    }

                    m_bindsContext.UpdateList();
                }    
            }
        }

        // Reached on every pass that gets past the null guard, including passes with no presses.
        HotkeyManager.Sleep(0.5f);
    }

    [GameHotkey(GameInput.ActionType.NavStart)]
    public void NavEmpty()
    {
        Debug.Log("--");
    }
}
