/*
 * Breakable scene object. A trigger hit from layer 29 or 8 destroys and toggles the listed
 * objects, makes the listed bodies dynamic and pushes them along the car's velocity, then fires
 * onDestroy. A minute later it spawns a replacement from Resources and removes itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PelvaLix;

public class ControlDestroy : MonoBehaviour
{
    public Transform[] destroyedObjects;
    public Transform[] disableObjects;
    public Transform[] enableObjects;
    public Rigidbody[] kinematicDisable;
    /// <summary>
    /// Scales car velocity into the impulse. For example, velocity (0, 0, 20) with force 10 gives
    /// an impulse of (0, 0, 200).
    /// </summary>
    public float force = 10f;
    public UnityEngine.Events.UnityEvent onDestroy;

    Collider _collider;
    public string prefab;
    void Start()
    {
        _collider = GetComponent<Collider>();
    }

    /// <summary>
    /// The replacement takes this object's position, rotation and parent. It is skipped when prefab
    /// is empty, and this object is destroyed one second later.
    /// </summary>
    IEnumerator Respawn()
    {
        yield return new WaitForSeconds(60);
        if (!string.IsNullOrEmpty(prefab))
        {
            Instantiate(Resources.Load(prefab), transform.position, transform.rotation, transform.parent);
        }
        yield return new WaitForSeconds(1);
        Destroy(gameObject);
    }
    private void OnTriggerEnter(Collider collision)
    {
        if (collision.gameObject.layer == 29 || collision.gameObject.layer == 8)
        {
            // Disabling the trigger first stops later contacts from repeating the break.
            _collider.enabled = false;
            for (int i = destroyedObjects.Length - 1; i >= 0; i--)
            {
                if (destroyedObjects[i] != null)
                {
                    Destroy(destroyedObjects[i].gameObject);
                }
            }
            foreach (Transform item in disableObjects)
            {
                item.gameObject.SetActive(false);
            }
            foreach (Transform item in enableObjects)
            {
                item.gameObject.SetActive(true);
            }

            // Reads carX from a RaceCar on the root of the hitting object. When the root has no
            // RaceCar, the null-conditional yields null and no impulse is applied, though the
            // bodies still stay dynamic only if reached.
            Car car = collision.transform.root.GetComponent<RaceCar>()?.carX;
            if (car != null)
            {
                for (int i = 0; i < kinematicDisable.Length; i++)
                {
                    Rigidbody str = kinematicDisable[i];
                    str.isKinematic = false;
                    // Every listed body receives the same impulse, derived from the car's
                    // velocity.
                    Vector3 dir = car.velocity * force;
                    str.AddForce(dir, ForceMode.Impulse);
                }
            }
            StartCoroutine(Respawn());
            onDestroy.Invoke();

        }
    }
}
