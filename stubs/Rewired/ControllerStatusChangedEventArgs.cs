// Stand-in for Rewired (input library): the payload of the controller connected/disconnected events.
using System;

namespace Rewired
{
    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public ControllerStatusChangedEventArgs(Controller controller)
        {
            name = controller.name;
            controllerId = controller.id;
            controllerType = controller.type;
        }

        public string name { get; }
        public int controllerId { get; }
        public ControllerType controllerType { get; }
    }
}
