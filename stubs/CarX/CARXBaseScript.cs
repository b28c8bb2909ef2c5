// Stand-in for the car physics engine's script base (CarX): lifecycle of car add-on components (sounds, smoke, rev limiter).
using UnityEngine;

// A component under a car: OnEnable asks OnEnableHandler whether it can run; while it runs, Update calls
// UpdateHandler(dt); OnDisable calls OnDisableHandler for a handler that was running.
public class CARXBaseScript : MonoBehaviour
{
    private bool m_handlerActive;

    public bool isEnabled => m_handlerActive;

    protected virtual bool OnEnableHandler()
    {
        return true;
    }

    protected virtual void OnDisableHandler()
    {
    }

    protected virtual void UpdateHandler(float dt)
    {
    }

    protected virtual void OnEnable()
    {
        m_handlerActive = OnEnableHandler();
    }

    protected virtual void OnDisable()
    {
        if (m_handlerActive)
        {
            m_handlerActive = false;
            OnDisableHandler();
        }
    }

    protected virtual void Update()
    {
        if (m_handlerActive)
            UpdateHandler(Time.deltaTime);
    }
}
