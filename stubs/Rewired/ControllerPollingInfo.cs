// Stand-in for Rewired (input library): the result of polling controllers for an element that went down.
using UnityEngine;

namespace Rewired
{
    public struct ControllerPollingInfo
    {
        internal ControllerPollingInfo(Controller controller, ControllerElementIdentifier identifier, int elementIndex, Pole axisPole)
        {
            success = true;
            this.controller = controller;
            controllerId = controller.id;
            controllerType = controller.type;
            controllerName = controller.name;
            elementType = identifier.elementType;
            this.elementIndex = elementIndex;
            elementIdentifierId = identifier.id;
            elementIdentifierName = identifier.name;
            this.axisPole = axisPole;
            var keyboard = controller as Keyboard;
            keyboardKey = keyboard != null && identifier.elementType == ControllerElementType.Button
                ? keyboard.GetKeyCodeByButtonIndex(elementIndex)
                : KeyCode.None;
        }

        public bool success { get; }
        public Controller controller { get; }
        public int controllerId { get; }
        public ControllerType controllerType { get; }
        public string controllerName { get; }
        public ControllerElementType elementType { get; }
        // Index among the controller's elements of that type (buttons or axes).
        public int elementIndex { get; }
        public int elementIdentifierId { get; }
        public string elementIdentifierName { get; }
        public Pole axisPole { get; }
        public KeyCode keyboardKey { get; }
    }
}
