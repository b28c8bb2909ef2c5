using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameInput
{
    // One game action and its state for the current input tick. InputManager clears it, lets every button bind
    // add to it, then calls ApplyAxis.
    public class Action
    {
        public readonly ActionType actionType;
        public readonly ActionValueType valueType;
        // Shapes an axis value (dead zone, linearity); null leaves it as read.
        public Func<float, float> signalCurveAffector;

        public float value;
        public bool pressed;
        public bool released;

        public readonly List<BindElement> activeBinds = new List<BindElement>();
        // The bind that changed state most recently; the action's pressed/hold/released come from it.
        public BindElement lastActiveBind;

        public Action(ActionType actionType, ActionValueType valueType = ActionValueType.Single, Func<float, float> signalCurveAffector = null)
        {
            this.actionType = actionType;
            this.valueType = valueType;
            this.signalCurveAffector = signalCurveAffector;
        }

        public static Action[] GetActionDefines()
        {
            var values = (ActionType[])Enum.GetValues(typeof(ActionType));
            var actions = new Action[values.Length];
            foreach (var type in values)
            {
                actions[(int)type] = Define(type);
            }
            return actions;
        }

        // Menu navigation actions: fixed binds, not listed for rebinding.
        public static bool IsSystemAction(ActionType type)
        {
            return type != ActionType.None && type <= ActionType.MenuLayerSeparator;
        }

        public void Clear()
        {
            value = 0f;
            pressed = false;
            released = false;
        }

        // Button binds have already added their values. An axis takes over while it is the last bind that moved.
        public void ApplyAxis()
        {
            for (int i = 0; i < activeBinds.Count; i++)
            {
                if (activeBinds[i].IsActive())
                {
                    lastActiveBind = activeBinds[i];
                }
            }
            var axis = lastActiveBind as BindAxisElement;
            if (axis != null)
            {
                axis.Apply(this);
            }
            else if (valueType == ActionValueType.Dual)
            {
                value = Mathf.Clamp(value, -1f, 1f);
            }
            else
            {
                value = Mathf.Clamp01(value);
            }
        }

        public DeviceType GetLastDeviceType()
        {
            if (lastActiveBind == null || lastActiveBind.deviceInfo == null)
            {
                return DeviceType.Unknown;
            }
            return lastActiveBind.deviceInfo.carxDeviceType;
        }

        public override string ToString()
        {
            return actionType + "=" + value;
        }

        private static Action Define(ActionType type)
        {
            switch (type)
            {
                case ActionType.Turn:
                    return new Action(type, ActionValueType.Dual, SteeringCurve);
                case ActionType.Accelerate:
                    return new Action(type, ActionValueType.Single, v => Shape(v, InputManager.settings.Params.accLinearity));
                case ActionType.Brake:
                    return new Action(type, ActionValueType.Single, v => Shape(v, InputManager.settings.Params.brakeLinearity));
                case ActionType.Clutch:
                    return new Action(type, ActionValueType.Single, v => Shape(v, InputManager.settings.Params.clutchLinearity));
                case ActionType.HandBrake:
                    return new Action(type, ActionValueType.Single, v => Shape(v, InputManager.settings.Params.handbrakeLinearity));
                default:
                    return new Action(type);
            }
        }

        // Linearity 1 keeps the value as read; lower values make the response progressive (power up to 3).
        private static float Shape(float magnitude, float linearity)
        {
            float power = 1f + 2f * (1f - Mathf.Clamp01(linearity));
            return Mathf.Pow(Mathf.Clamp01(magnitude), power);
        }

        private static float SteeringCurve(float value)
        {
            var p = InputManager.settings.Params;
            float deadzone = Mathf.Clamp(p.steeringDeadzone, 0f, 0.95f);
            float magnitude = Mathf.Abs(value);
            if (magnitude <= deadzone)
            {
                return 0f;
            }
            magnitude = (magnitude - deadzone) / (1f - deadzone);
            return Mathf.Sign(value) * Shape(magnitude, p.steeringLinearity);
        }
    }
}
