/*
 * A view model for one input device on the settings screen, plus the list view and row controller
 * that display it. The model reads the device name and type from controller meta info. A DualShock
 * 4 extension overrides both with a localized name and the type "controller". Whether the device
 * is active is decided once, by comparing it with Rewired's last active controller. The row copies
 * these values into properties, and a miss-click is forwarded through the model to the context,
 * which opens that device's binds.
 */
using Binding;
using Binding.Base;
using Rewired;
using Rewired.ControllerExtensions;
using UnityEngine;

public class SettingsDeviceItemViewModel : BaseListItem 
{
    private UIInputSettingsContext m_context;
    public Controller controller { get; private set; }
    public string deviceName { get; private set; }
    public string deviceType { get; set; }
    public bool deviceActived { get; set; }

    public SettingsDeviceItemViewModel( UIInputSettingsContext context, Controller controller )
    {
        m_context = context;
        this.controller = controller;
        var meta = GameInput.ControllerMetaInfoManager.GetMetaInfo(controller);
        // A keyboard is labelled with both enum names joined, for example "Keyboard/Mouse",
        // because it also covers the mouse.
        if( controller.type == ControllerType.Keyboard )
            deviceType = controller.type + "/" + ControllerType.Mouse;
        else 
            deviceType = meta.carxDeviceType.ToString();
        // UpdateDeviceName runs after the type is set, so its DualShock 4 override of deviceType
        // takes effect.
        UpdateDeviceName();
        // Checked only at construction; later device activity does not update this flag.
        deviceActived = ReInput.controllers.GetLastActiveController().id == controller.id;
    }

    public void UpdateDeviceName()
    {
        var meta = GameInput.ControllerMetaInfoManager.GetMetaInfo(controller);
        deviceName = meta.name;   

        var ps4Ext = controller.GetExtension<IDualShock4Extension>();
        if ( ps4Ext != null )
        {
            deviceName = LocalizationKeys.ps4_dualshock_gamepad_name.Localized();
            deviceType = "controller";
        }
    }
    
    public override void OnClick()
    {
        base.OnClick();
    }

    public void OnMissClick()
    {
        m_context.ShowBinds(controller);
    }
}

public class SettingsDevicesList : ListView<SettingsDeviceItemViewModel, SettingsDeviceItemView> { }
public class SettingsDeviceItemView : BaseItemController<SettingsDeviceItemViewModel>
{
    public Property<string> deviceName       = new StringProperty();
    public Property<string> deviceType       = new StringProperty();
    public Property<bool> deviceActived      = new BoolProperty();
    public Property<bool> showDeviceType     = new BoolProperty();

    public override void SetItem(SettingsDeviceItemViewModel newItem)
    {
        base.SetItem(newItem);
        // A null item leaves the previous display values in place.
        if( newItem == null )
            return;
        
        deviceName.value = newItem.deviceName;
        deviceType.value = newItem.deviceType;
        deviceActived.value = newItem.deviceActived;
        showDeviceType.value = true;
    }

    public void OnMissClick()
    {
        m_item.OnMissClick();
    }
}
