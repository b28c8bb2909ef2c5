using UnityEngine;

namespace SplineLogic
{
    // A curve parametrised by distance along it (metres from its first point).
    public interface ISpline
    {
        float length { get; }
        bool isClosed { get; }

        void SamplePoint(float distance, out Vector3 point);

        void SamplePoint(float distance, out Vector3 point, out Vector3 direction);

        // Nearest point of the curve and its distance along the curve.
        void ProjectPoint(Vector3 point, out Vector3 projected, out float distance);

        // Distance along the curve of the nearest point, and the signed side offset (positive = right of the direction).
        void ProjectPoint(Vector3 point, out float distance, out float sideOffset);
    }
}
