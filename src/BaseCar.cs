using System;
using PelvaLix;
using UnityEngine;

// A car object wrapping the physics car (PelvaLix.Car on the same object) and its setup.
public class BaseCar : MonoBehaviour
{
    // A car setup as stored in profile XML or the profiles asset.
    [Serializable]
    public class Desc
    {
        public string name = "";
        public CarDesc carXDesc = new CarDesc();
    }

    private Car m_carX;
    private Desc m_desc;

    public Car carX
    {
        get
        {
            if (m_carX == null)
                m_carX = GetComponent<Car>();
            return m_carX;
        }
    }

    public Transform getTransform => transform;

    public Desc desc => m_desc;

    public virtual void SetDesc(Desc desc)
    {
        if (desc == null)
            return;
        m_desc = desc;
        if (carX != null)
            carX.SetDesc(desc.carXDesc);
    }

    // Wraps a bare physics description into a car setup.
    public Desc GetDesc(CarDesc carDesc)
    {
        return new Desc { name = name, carXDesc = carDesc ?? new CarDesc() };
    }
}
