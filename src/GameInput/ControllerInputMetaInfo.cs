/*
 * Keeps a fixed table of 32 slots holding ControllerMetaInfo for Rewired controllers, storing the
 * slot index as a string in the controller's tag so lookup needs no scan. GetMetaInfo registers a
 * controller on a miss, while TryGetMetaInfo just returns null. A slot counts only if its entry
 * refers back to the same controller object, so stale or foreign tags read as unregistered.
 */
using Rewired;
using UnityEngine;

namespace GameInput
{
	public static class ControllerMetaInfoManager
	{
		const int MAX_DEVICES = 32;
		static ControllerMetaInfo[] slots = new ControllerMetaInfo[MAX_DEVICES];

		public static ControllerMetaInfo TryGetMetaInfo(this Rewired.Controller controller)
		{
			int controllerSlot = GetDeviceSlot(controller);
			if (controllerSlot == -1)
			{
				return null;
			}
			return slots[controllerSlot];
		}

		public static ControllerMetaInfo GetMetaInfo(this Rewired.Controller controller)
		{			
			int controllerSlot = GetDeviceSlot(controller);
			if (controllerSlot == -1) 
			{				
				return RegisterDevice(controller, controller.name);
			}
			return slots[controllerSlot];
		}

		public static string Name(this Rewired.Controller controller)
		{
			return GetMetaInfo(controller).name;
		}

		public static string ToStringInfo(this Rewired.Controller controller)
		{
			if (controller == null) return "Null";
			return GetMetaInfo(controller).ToString() ?? "";
		}

		public static ControllerMetaInfo RegisterDevice(Rewired.Controller controller, string controllerName)
		{
			int controllerSlot = GetDeviceSlot(controller);
			if (controllerSlot != -1) 
			{
				// already registered
				return slots[controllerSlot];  
			}
			
			for (int i = 0; i < MAX_DEVICES; i++)
			{
				if (slots[i] != null) continue;
				controllerSlot = i;
				break;
			}
			// When all 32 slots are taken, nothing is stored and null is returned, which
			// GetMetaInfo passes on.
			if (controllerSlot == -1) return null;
			
			// The tag is the only link from controller to slot; overwriting it elsewhere makes the
			// controller look unregistered.
			controller.tag = "" + controllerSlot;
			slots[controllerSlot] = (new ControllerMetaInfo(controller, controllerName));
			
			return slots[controllerSlot];
		}
		
		public static void UnregisterDevice(Rewired.Controller controller)
		{
			int controllerSlot = GetDeviceSlot(controller);
			if (controllerSlot != -1) 
			{
				// The tag is left in place; once the slot is empty or reused by another
				// controller, the owner check in GetDeviceSlot makes it read as unregistered.
				slots[controllerSlot] = null;
			}
		}

		private static int GetDeviceSlot(Rewired.Controller controller) 
		{
			if (string.IsNullOrEmpty(controller.tag)) 
			{
				return -1;
			}
			
			int controllerSlot = int.Parse(controller.tag);
			// An index past the table, an empty slot, or a slot owned by a different controller
			// all mean not registered.
			if (controllerSlot >= MAX_DEVICES || slots[controllerSlot] == null || slots[controllerSlot].rewiredController != controller)
			{
				return -1;
			}
			
			return controllerSlot;
		}
	}

	public class ControllerMetaInfo
	{
		public Rewired.Controller rewiredController { get; private set; }
		public ControllerType type => rewiredController.type;
		public string name { get; private set; }
		public string hardwareIdentifier => rewiredController.hardwareIdentifier;
		public DeviceType carxDeviceType { get; private set; }
		public bool isPS4PadCompatible { get; private set; } = false;
		public bool isVibroSupport { get; private set; } = false;
		
		public int userId;
		
		public int deviceData = -1;
		
		public ControllerMetaInfo(Rewired.Controller controller, string controllerName) 
		{			
			this.rewiredController = controller;
			this.name = controllerName;

			// These values are computed once at registration and are not refreshed while the entry
			// lives.
			isPS4PadCompatible = InputManager.IsPS4PadCompatible(controller);
			userId = InputManager.GetUserId(controller);
			carxDeviceType = GameInput.InputSettings.DeviceProfile.DetermineDeviceType(controller, controllerName);

			var joystick = controller as Joystick;
			isVibroSupport = joystick != null && joystick.supportsVibration;
			deviceData = -1;
		}

		public override string ToString() { return name + "[" + carxDeviceType + "]"; }
	}
}
