using UnityEngine;

// A view of the race camera rig (chase, cockpit, bumper, TV, photo, free). The rig's CameraSwitch keeps exactly one
// enabled and gives them all the car to look at; each one moves the rig object it sits on.
public abstract class BaseCamera : MonoBehaviour
{
    // Set when the target changed: the car model may be rebuilt, so tagged points are looked up again.
    [System.NonSerialized]
    public bool needRefreshTarget;

    public abstract void SetTarget(RaceCar target);

    public virtual void SetFOV(float fov)
    {
    }

    // The next update jumps to the wanted pose instead of easing towards it (teleports, new target).
    public virtual void ResetInterpolation()
    {
    }

    // Replaces point with the child of its car tagged tag once the car model is loaded; untagged or missing
    // points stay on what was there (the car's root).
    protected void RefreshTargetIfNeeded(ref Transform point, string tag)
    {
        if (!needRefreshTarget || point == null)
            return;

        RaceCar car = point.GetComponentInParent<RaceCar>();
        if (car != null && !car.isLoaded)
            return;

        needRefreshTarget = false;
        if (car == null || string.IsNullOrEmpty(tag) || tag == "Untagged")
            return;

        Transform found = FindTagged(car.transform, tag);
        if (found != null)
            point = found;
    }

    // root or the first of its children (inactive ones too) tagged tag
    internal static Transform FindTagged(Transform root, string tag)
    {
        if (root.CompareTag(tag))
            return root;
        for (int i = 0; i < root.childCount; i++)
        {
            Transform found = FindTagged(root.GetChild(i), tag);
            if (found != null)
                return found;
        }
        return null;
    }
}
