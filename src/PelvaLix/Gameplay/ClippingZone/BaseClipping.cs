using UnityEngine;

namespace PelvaLix.Gameplay.ClippingZone
{
    // A clipping target on the track (zone, point, XDS spline zone, event pumpkin) reacting to the player's car.
    // Entering counts the car's colliders in and picks up its DriftController; when the last one has left and the
    // target was not failed, it is Activated (passed). A fail gate behind it, or the race ending while it is
    // Initiated, fails it. Subclasses add what they measure and report.
    public abstract class BaseClipping : MonoBehaviour
    {
        public enum State
        {
            Idle = 0,
            None = Idle,
            Initiated,
            Activated,
            Failed
        }

        // XDS sector this target belongs to (-1: none)
        public int sector = -1;

        protected State m_state = State.Idle;
        protected DriftController m_driftController;
        protected RaceCar m_playerCar;
        protected int m_counterCollisions;
        protected bool m_cachedController;

        public State state => m_state;

        // Called with null by a touch (SetTouch): the player's car is taken then.
        protected virtual void OnTriggerEnter(Collider other)
        {
            if (other == null)
            {
                TakePlayerCar(null);
                return;
            }
            RaceCar car = PlayerCarOf(other);
            if (car == null)
                return;
            TakePlayerCar(car);
            m_counterCollisions++;
        }

        protected virtual void OnTriggerStay(Collider other)
        {
            if (other == null)
                TakePlayerCar(null);
        }

        protected virtual void OnTriggerExit(Collider other)
        {
            if (other == null || PlayerCarOf(other) == null)
                return;
            m_counterCollisions = Mathf.Max(0, m_counterCollisions - 1);
            if (m_counterCollisions == 0 && (m_state == State.Idle || m_state == State.Initiated))
                m_state = State.Activated;
        }

        // The car went through the fail gate of this target without passing it.
        public virtual void OnFailGate(Collider other)
        {
            if (other == null || PlayerCarOf(other) == null)
                return;
            if (m_state == State.Idle || m_state == State.Initiated)
                m_state = State.Failed;
        }

        public virtual void Reset()
        {
            m_state = State.Idle;
            m_counterCollisions = 0;
        }

        public void FailByRaceEnd()
        {
            if (m_state == State.Initiated)
                m_state = State.Failed;
        }

        // A collider of a car.
        public static bool IsCar(Collider collider)
        {
            return collider != null && collider.GetComponentInParent<RaceCar>() != null;
        }

        // True when the collider is not the player's car (another car, a prop, or none): no reaction for it.
        protected bool CheckCarSelfCollider(Collider other)
        {
            return other == null || PlayerCarOf(other) == null;
        }

        // The car of the collider when it is the player's car (any car when no player control exists).
        protected RaceCar PlayerCarOf(Collider collider)
        {
            if (collider == null)
                return null;
            RaceCar car = collider.GetComponentInParent<RaceCar>();
            if (car == null)
                return null;
            var control = PlayerCarControl.instance;
            if (control != null && control.car != null && control.car != car)
                return null;
            return car;
        }

        private void TakePlayerCar(RaceCar car)
        {
            if (car == null)
                car = m_playerCar != null ? m_playerCar : (PlayerCarControl.instance != null ? PlayerCarControl.instance.car : null);
            if (car == null)
                return;
            m_playerCar = car;
            if (!m_cachedController || m_driftController == null)
            {
                m_driftController = car.GetComponent<DriftController>();
                m_cachedController = m_driftController != null;
            }
        }
    }
}
