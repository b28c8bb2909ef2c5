namespace Binding.Base
{
    // Plain data object whose Property fields a view binds to (list element data, composite values).
    public class BaseBindingTarget
    {
    }
}
