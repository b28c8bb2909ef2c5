using System;
using System.Collections.Generic;
using Rewired;

namespace GameInput
{
    public partial class InputSettings
    {
        // The binds of one device. Element names are Rewired's ("Up Arrow", "Left Stick X", ...).
        public class DeviceProfile
        {
            public List<BindButtonElement> buttons = new List<BindButtonElement>();
            public List<BindAxisElement> axises = new List<BindAxisElement>();

            // Name fragments of racing wheels (matched in lower case against the device names).
            private static readonly string[] s_wheelNames = { "wheel", "racing", "driving force", "momo", "thrustmaster", "fanatec" };

            public static DeviceType DetermineDeviceType(Controller controller, string controllerName)
            {
                switch (controller.type)
                {
                    case ControllerType.Keyboard:
                        return DeviceType.Keyboard;
                    case ControllerType.Mouse:
                        return DeviceType.Mouse;
                    case ControllerType.Joystick:
                        return IsWheel(controller, controllerName) ? DeviceType.Wheel : DeviceType.Gamepad;
                    default:
                        return DeviceType.Unknown;
                }
            }

            private static bool IsWheel(Controller controller, string controllerName)
            {
                foreach (var element in controller.ElementIdentifiers)
                {
                    if (element.elementType == ControllerElementType.Axis && InputManager.CompareControlElementName(element.name, "Wheel"))
                    {
                        return true;
                    }
                }
                string names = ((controllerName ?? "") + "|" + controller.name + "|" + controller.hardwareName).ToLowerInvariant();
                foreach (var fragment in s_wheelNames)
                {
                    if (names.Contains(fragment))
                    {
                        return true;
                    }
                }
                return false;
            }

            public void ConstructDefault(ControllerMetaInfo meta)
            {
                buttons.Clear();
                axises.Clear();
                foreach (var d in DefaultBinds.For(meta.carxDeviceType))
                {
                    if (d.isAxis)
                    {
                        axises.Add(new BindAxisElement(d.element, d.min, d.max, false, d.action));
                    }
                    else
                    {
                        buttons.Add(new BindButtonElement(d.element, d.action, d.buttonType));
                    }
                }
            }

            // Attaches every bind to its element on the controller. Binds naming an element the controller does not
            // have are dropped from the profile.
            public void Bind(Controller controller)
            {
                var meta = controller.GetMetaInfo();
                buttons.RemoveAll((b) => { return !BindButton(b, controller, meta); });
                axises.RemoveAll((a) => { return !BindAxis(a, controller as ControllerWithAxes, meta); });
            }

            private static bool BindButton(BindButtonElement bind, Controller controller, ControllerMetaInfo meta)
            {
                bind.deviceInfo = meta;
                bind.UpdateElementActionResource();
                foreach (var button in controller.Buttons)
                {
                    if (bind.IsBindElementName(button.elementIdentifier.name))
                    {
                        bind.inputButton = button;
                        return true;
                    }
                }
                GameLog.Print(AlertLevel.Warning, "Input", "No button '" + bind.elementName + "' on " + meta.name + ": bind of " + bind.bindedAction + " dropped");
                return false;
            }

            private static bool BindAxis(BindAxisElement bind, ControllerWithAxes controller, ControllerMetaInfo meta)
            {
                bind.deviceInfo = meta;
                bind.UpdateElementActionResource();
                if (controller != null)
                {
                    foreach (var axis in controller.Axes)
                    {
                        if (bind.IsBindElementName(axis.elementIdentifier.name))
                        {
                            bind.inputAxis = axis;
                            return true;
                        }
                    }
                }
                GameLog.Print(AlertLevel.Warning, "Input", "No axis '" + bind.elementName + "' on " + meta.name + ": bind of " + bind.bindedAction + " dropped");
                return false;
            }
        }
    }
}
