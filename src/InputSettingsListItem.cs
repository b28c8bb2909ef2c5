/*
 * A list item for one input action on the key-binding settings screen. On construction and on each
 * UpdateBindsName it scans the action's active binds and keeps the first one that passes the
 * display filter and matches the context's controller, wrapped in a fresh BindData. Calibration
 * state lives on that BindData, so replacing the bind also drops any calibration in progress. User
 * requests (mouse polling, clearing, the calibration dialog, picking an axis) are forwarded to the
 * owning context, which does the binding and refreshes the items.
 */
using Binding;
using Binding.Components;
using DG.Tweening;
using GameInput;
using Rewired;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.Events;
using Binding.Base;

public class InputSettingsListItem : BaseListItem
{
    public UIInputBindsSettingsContext context;
    public GameInput.Action action;
    public string title;
    public ButtonDisplayMode m_flags;
    public BindData bind;
    public bool updatedNames;

    public InputSettingsListItem(UIInputBindsSettingsContext context, GameInput.Action action, string title, ButtonDisplayMode displayMode = ButtonDisplayMode.ALL)
    {
        this.context = context;
        this.action = action;
        // The stored title is not the constructor argument: the argument is lowercased and
        // combined with the input_action_ localization key.
        this.title = LocalizationKeys.input_action_.AddLocalized(title.ToLower());
        this.m_flags = displayMode;
        // The bind is resolved at once, so a new item already knows which bind to show.
        UpdateBindsName();
    }

    public BindElement GetElement()
    {
        if( bind != null )
        {
            return bind.baseElement;
        }
        return null;
    }

    public string GetElementName()
    {
        BindElement element = GetElement();
        if (element == null)
            return "";

        return element.elementId;
    }

    public void UpdateBindsName()
    {
        // Cleared first so a bind that no longer matches does not linger when nothing qualifies.
        bind = null;
        // With no active binds this returns before updatedNames is set, so that flag stays as it
        // was.
        if (action.activeBinds.Count == 0)
            return;
        foreach( BindElement item in action.activeBinds )
        {   
            if( !IsBindDisplayable(item) )
                continue;

            Controller controller = item.deviceInfo.rewiredController;
            // A gamepad-style context needs the same controller type and the same hardware
            // identifier. A keyboard context also accepts mouse binds, so one keyboard row can
            // show a mouse button.
            if( context.controller.type != ControllerType.Keyboard )
            {
                if( controller.type != context.controller.type )
                    continue;
                if( controller.hardwareIdentifier != context.controller.hardwareIdentifier )
                    continue;
            }
            else
            {
                if( controller.type != ControllerType.Mouse && controller.type != ControllerType.Keyboard )
                    continue;
            }

            BindAxisElement axisElement = item as BindAxisElement;
            // The min, max and invert values are copied from the axis element. For button binds
            // they are left at 0 and false.
            BindData newData = new BindData
            {
                action = action,
                baseElement = item,
                elementButton = item as BindButtonElement,
                elementAxis = axisElement,
                calibrationMode = false,
                currentAxis = 0f,
                currentNormalizedAxis = 0f,
                invert = axisElement != null ? axisElement.invert : false,
                minAxis = axisElement != null ? axisElement.minValue : 0f,
                maxAxis = axisElement != null ? axisElement.maxValue : 0f,
            };
            // Only the first matching bind is kept; later matches are ignored.
            bind = newData;
            break;
        }

        updatedNames = true;
    }

    public void Calibration()
    {
        // Does nothing for button binds or when no bind was found.
        if( bind != null && bind.elementAxis != null )
        {
            bind.calibrationMode = !bind.calibrationMode;
            if ( bind.calibrationMode )
            {
                // Entering calibration zeroes the range on the bind element itself, not only on
                // the BindData copy.
                bind.elementAxis.minValue = 0;
                bind.elementAxis.maxValue = 0;
            }
            else
            {
                CancelCalibration();
            }
        }
    }

    /// <summary>
    /// Returns true only when calibration was active and has just been switched off. The axis range
    /// is not restored here.
    /// </summary>
    public bool CancelCalibration()
    {
        bool canceled = false;
        if( bind != null && bind.calibrationMode )
        {
            bind.calibrationMode = false;
            canceled = true;
        }    
        return canceled;
    }

    public bool IsCalibration()
    {
        return bind != null && bind.calibrationMode;
    }

    private bool IsBindDisplayable(BindElement bind)
    {
        // Only button binds are filtered; axis binds always count as displayable.
        BindButtonElement element = bind as BindButtonElement;
        if (element == null)
            return true;

        if (action.valueType ==  ActionValueType.Dual)
        {
            // For two-sided actions the display flags hide one half. For example, EXCLUDE_NEGATIVE
            // hides Negative button binds, so this row shows only the positive side.
            if ((m_flags & ButtonDisplayMode.EXCLUDE_NEGATIVE) != 0 && (element.bindType == BindButtonType.Negative))
                return false;
            if ((m_flags & ButtonDisplayMode.EXCLUDE_POSITIVE) != 0 && (element.bindType == BindButtonType.Positive))
                return false;
        }

        return true;
    }

    public void PollBind()
    {
        // Only the mouse is polled here, for a button pressed this frame. Other devices are left
        // to the context through PollItem.
        ControllerPollingInfo info =  ReInput.controllers.polling.PollControllerForFirstButtonDown(ControllerType.Mouse, ReInput.controllers.Mouse.id);
        if( info.success )
        {
            context.TryBind(this, info);
        }
        else
        {
            context.PollItem(this);
        }
    }

    public void ShowCalibration()
    {
        context?.ShowCalibrationDialog(this);
    }

    public void ClearBind()
    {
        context?.ClearItem(this);
    }

    public bool IsNegative()
    {
        // True when the positive side is excluded, meaning this row stands for the negative half
        // of the action.
        return ( m_flags & ButtonDisplayMode.EXCLUDE_POSITIVE ) != 0;
    }

    public void ShowAxis()
    {
        UISelectAxisContext.Show(context.owner, (axis) =>
        {
            // A null axis from the selection dialog is ignored.
            if( axis == null )
                return;

            // The axis's own device is preferred; the context's controller is the fallback. After
            // SetBind every item is refreshed, not just this one.
            var controller = axis.device ?? context.controller;
            InputManager.instance.SetBind(controller, ControllerElementType.Axis, action, axis.title);
            context.UpdateItems();
        });
    }
}
