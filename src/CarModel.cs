using System;
using UnityEngine;

// The visual model of a car: its wheels (hub transforms under the car) and whether its parts are still loading.
public class CarModel : MonoBehaviour
{
    [Serializable]
    public class CarWheel
    {
        public Transform hub;
    }

    // FL, FR, RL, RR
    public CarWheel[] carWheels = new CarWheel[0];

    private bool m_loading;

    public bool IsLoading()
    {
        return m_loading;
    }

    public void SetLoading(bool loading)
    {
        m_loading = loading;
    }
}
