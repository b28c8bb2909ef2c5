using UnityEngine;

// Measures the player's car's jumps: the velocity at take-off (speedJump, m/s) of the last jump.
public class JumpParamsController : MonoBehaviour
{
    public static JumpParamsController instance { get; private set; }

    public Vector3 speedJump;
    public bool inAir { get; private set; }

    private RaceCar m_car;

    private void Awake()
    {
        instance = this;
        m_car = GetComponent<RaceCar>();
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    private void FixedUpdate()
    {
        if (m_car == null || m_car.carX == null)
            return;
        bool air = !m_car.onGround && !m_car.flipped;
        if (air && !inAir)
        {
            // take-off: forward speed in x, vertical in y
            Vector3 v = m_car.carX.velocity;
            speedJump = new Vector3(new Vector2(v.x, v.z).magnitude, v.y, 0f);
        }
        inAir = air;
    }
}
