using UnityEngine;

namespace Binding.Base
{
    // A widget (HUD element, card, list element view) whose Property fields a view binds to; it has no context lifecycle.
    public class BehaviourBindingTarget : MonoBehaviour
    {
    }
}
