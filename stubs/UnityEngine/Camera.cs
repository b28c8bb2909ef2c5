// Stand-in for Unity engine: Camera (state plus real projection math; rendering itself is a no-op).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static readonly List<Camera> s_cameras = new List<Camera>();

        public Camera()
        {
            s_cameras.Add(this);
        }

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        private float? m_aspect;

        // Times Render() was called (stand-in record).
        public int renderCount { get; private set; }

        public static Camera main
        {
            get
            {
                foreach (Camera c in Live())
                {
                    if (c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        public static Camera[] allCameras { get { return new List<Camera>(Live()).ToArray(); } }

        private static IEnumerable<Camera> Live()
        {
            s_cameras.RemoveAll(c => c.m_destroyed);
            foreach (Camera c in s_cameras.ToArray())
            {
                if (c.isActiveAndEnabled && !c.gameObject.m_isAsset) yield return c;
            }
        }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : (int)(Screen.width * rect.width); } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : (int)(Screen.height * rect.height); } }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
            set
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public float aspect
        {
            get { return m_aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { m_aspect = value; }
        }

        // Point in camera space: x right, y up, z forward distance.
        private Vector3 ToLocal(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
        private Vector3 ToWorld(Vector3 local) { return transform.position + transform.rotation * local; }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = ToLocal(position);
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = local.z;
            if (Math.Abs(z) < 1e-7f) z = 1e-7f;
            return new Vector3(0.5f + 0.5f * local.x / (z * tan * aspect), 0.5f + 0.5f * local.y / (z * tan), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = position.z;
            return ToWorld(new Vector3((position.x - 0.5f) * 2f * z * tan * aspect, (position.y - 0.5f) * 2f * z * tan, z));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(near, far - near);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        public void Render() { renderCount++; }
    }
}

namespace UnityEngine.Experimental.Rendering.HDPipeline
{
    [DisallowMultipleComponent]
    public class HDAdditionalCameraData : MonoBehaviour
    {
        public enum AntialiasingMode
        {
            None = 0,
            FastApproximateAntialiasing = 1,
            TemporalAntialiasing = 2,
            SubpixelMorphologicalAntiAliasing = 3
        }

        public AntialiasingMode antialiasing;
    }
}
