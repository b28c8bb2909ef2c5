// Stand-in for Rewired (input library): a controller whose element values the program sets itself.
namespace Rewired
{
    // Nothing in the game creates one; InputManager's OnCustomControllerCreated takes the type.
    public abstract class CustomController : ControllerWithAxes
    {
        protected CustomController(int id, string name)
            : base(ControllerType.Custom, id, name, "Custom:" + name + ":" + id)
        {
        }
    }
}
