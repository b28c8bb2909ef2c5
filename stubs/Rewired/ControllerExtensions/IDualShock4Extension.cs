// Stand-in for Rewired (input library): the DualShock 4 controller extension (present on stand-in DualShock 4 pads).
namespace Rewired.ControllerExtensions
{
    public interface IDualShock4Extension
    {
    }

    internal sealed class DualShock4Extension : IDualShock4Extension
    {
    }
}
