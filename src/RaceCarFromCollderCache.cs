using System.Collections.Generic;
using UnityEngine;

// Finds the race car a collider belongs to, remembering the answer per collider (collisions repeat every step).
public class RaceCarFromCollderCache
{
    private readonly Dictionary<Collider, RaceCar> m_cache = new Dictionary<Collider, RaceCar>();

    public RaceCar GetCar(Collision collision)
    {
        return collision != null ? GetCar(collision.collider) : null;
    }

    public RaceCar GetCar(Collider collider)
    {
        if (collider == null)
            return null;

        RaceCar car;
        if (m_cache.TryGetValue(collider, out car) && car != null)
            return car;

        car = collider.GetComponentInParent<RaceCar>();
        if (car == null && collider.attachedRigidbody != null)
            car = collider.attachedRigidbody.GetComponent<RaceCar>();

        if (car != null)
            m_cache[collider] = car;
        else
            m_cache.Remove(collider);
        return car;
    }
}
