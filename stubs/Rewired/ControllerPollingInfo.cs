// Stand-in for Rewired (input library): the result of polling controllers for an element that went down.
namespace Rewired
{
    public struct ControllerPollingInfo
    {
        internal ControllerPollingInfo(Controller controller, ControllerElementIdentifier identifier, int elementIndex)
        {
            success = true;
            this.controller = controller;
            controllerType = controller.type;
            elementType = identifier.elementType;
            this.elementIndex = elementIndex;
            elementIdentifierName = identifier.name;
        }

        public bool success { get; }
        public Controller controller { get; }
        public ControllerType controllerType { get; }
        public ControllerElementType elementType { get; }
        // Index among the controller's elements of that type (buttons or axes).
        public int elementIndex { get; }
        public string elementIdentifierName { get; }
    }
}
