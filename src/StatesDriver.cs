using UnityEngine;

// Per-frame driver of the state machine, on the "States" object (States adds it when it finds the states; the host
// may place it itself). On its first frame, with no state entered yet, it enters StartState.
public class StatesDriver : MonoBehaviour
{
    private void Start()
    {
        States.RegisterDriver(this);
        if (States.current == null && States.State<StartState>() != null)
            States.Change<StartState>();
    }

    private void Update()
    {
        States.Update();
    }
}
