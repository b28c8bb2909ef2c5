/*
 * Shows a rear-view mirror. A camera is cloned from a prefab under the player's car, faces
 * backward, and renders into a temporary texture bound to the UI image. The texture is sized to
 * the mirror rect in whole pixels. Position and size are stored in prefs as viewport coordinates
 * and clamped to the parent rect. The camera FOV is derived from the mirror width and eased toward
 * its target in Update. Visibility follows a prefs flag and the ChampionshipMode console value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DependencyInjector = DI.DependencyInjector;
using Binding.Base;
using Binding;

namespace HUD
{
    public class UIRearviewMirrorContext : BehaviourBindingTarget
    {
        [SerializeField] private Camera m_cameraPrefab;
        private Camera m_camera;
        private RenderTexture m_renderTarget;
        
        private RaceCar m_raceCar;
        /// <summary>
        /// Target FOV that Update eases toward, recomputed by UpdateCameraFov.
        /// </summary>
        private float m_cameraTargetFov = 60.0f;

        public readonly Binding.StringProperty hintReceiver = new Binding.StringProperty();
        private readonly BoolProperty m_visible = new BoolProperty(false);
        private readonly TextureProperty m_mirror = new TextureProperty();

        private GamePrefs m_prefs;
        private RectTransform m_rectTransform;
        private Camera m_uiCamera;
        private Canvas m_canvas;
        /// <summary>
        /// Used both as the smallest allowed mirror size and as the default size.
        /// </summary>
        private Vector2 m_minSize = new Vector2(300, 100);

        private void ClearCamera()
        {
            if (m_camera != null)
            {
                Destroy(m_camera.gameObject);
                m_camera = null;
            }
        }

        private void SetupCamera()
        {
            ClearCamera();
            
            if (m_raceCar == null)
                return;
            
            // The camera is parented to the car so it follows it.
            m_camera = Instantiate(m_cameraPrefab, m_raceCar.transform);
            m_camera.enabled = m_visible.value;
            
            ApplyRenderTarget();

            PelvaLix.CarDesc carCaresc = null;
            m_raceCar.GetComponent<PelvaLix.Car>().GetCarDesc(ref carCaresc);
            // Height is five sixths of the car's bounds height, so a height of 1.2 gives 1.0.
            float height = carCaresc.weight.bounds.size.y - carCaresc.weight.bounds.size.y / 6f;
            
            Vector3 backCarDir = -m_raceCar.transform.forward; 

            m_camera.transform.rotation = Quaternion.LookRotation(backCarDir);
            // The camera sits 0.2 behind the car's rear length and looks along the car's backward
            // direction.
            m_camera.transform.localPosition = new Vector3(0.0f, height, -(m_raceCar.lengthRear + 0.2f));
        }

        private void ApplyRenderTarget()
        {
            if (!m_camera)
            {
                return;
            }

            var size = m_rectTransform.rect;

            int width = (int)size.width;
            int height =(int) size.height;

            // The texture is reallocated only when the rect's truncated pixel size changes.
            if (m_renderTarget == null || m_renderTarget.width != width || m_renderTarget.height != height)
            {
                RenderTexture.ReleaseTemporary(m_renderTarget);
                m_renderTarget = RenderTexture.GetTemporary(width, height, 16, RenderTextureFormat.Default);
            }

            
            m_camera.targetTexture = m_renderTarget;
            m_mirror.value = m_renderTarget;

            UpdateCameraFov();
            // The FOV is applied immediately here, so a resize does not ease through intermediate
            // values.
            m_camera.fieldOfView = m_cameraTargetFov;
        }

        public void UpdateCameraFov()
        {
            var rect = m_rectTransform.rect;
            float rectWidth = rect.width;
            float fromFov = Camera.main != null ? Camera.main.fieldOfView : 60;
            // The blend factor is 0 at a 320-pixel-wide mirror and 1 at full screen width, and
            // Mathf.Lerp clamps it. On a 1920 screen a 1120 mirror gives 1 − 800/1600 = 0.5,
            // halfway between r_fovMirrorBase and the main camera FOV.
            float fov = Mathf.Lerp(GameConsole.Float["r_fovMirrorBase"], fromFov, 1 - (Screen.width - rectWidth) / (Screen.width - 320));
            float height = rect.height;
            float aspect = rectWidth / height;
            // The half-angle tangent is divided by the rect aspect. For 60° at a 300×100 mirror,
            // tan 30° ≈ 0.577 / 3 ≈ 0.192, which gives about 21.8°.
            float horizontalFov = 2.0f * Mathf.Atan(Mathf.Tan(fov * Mathf.Deg2Rad / 2) / aspect);
            m_cameraTargetFov = Mathf.Abs(horizontalFov * Mathf.Rad2Deg);
        }

        public void SetRaceCar(RaceCar raceCar)
        {
            var oldCar = m_raceCar;
            m_raceCar = raceCar;
            // Only a change from one existing car to another rebuilds the camera here; Start's own
            // SetupCamera call uses whatever car is set by then.
            if (oldCar && oldCar != raceCar)
            {
                SetupCamera();
            }
        }

        private void UpdateVisibility()
        {
            // The mirror shows only when the prefs flag is on and the console's ChampionshipMode
            // is false. The camera is disabled with it, so a hidden mirror does not render.
            m_visible.value = m_prefs.globals.isRearviewMirrorVisible && !GameConsole.Bool["ChampionshipMode"];
            if (m_camera != null)
            {
                m_camera.enabled = m_visible.value;
            }
        }

        private void Initialize()
        {
            LoadInfo(m_prefs.globals.rearviewMirrorInfo);
        }

        void Start()
        {
            m_prefs = DependencyInjector.Resolve<GamePrefs>();
            m_rectTransform = transform as RectTransform;
            // The root canvas's world camera is needed by LoadInfo and SaveInfo for viewport
            // conversion, so it must be set before Initialize.
            m_canvas = m_rectTransform.GetComponentInParent<Canvas>().rootCanvas;
            m_uiCamera = m_canvas.worldCamera;
            
            m_prefs.globals.onRearviewMirrorChanged += UpdateVisibility;
            UpdateVisibility();
            Initialize();

            SetupCamera();
            
            // Changing r_fovMirrorBase in the console recomputes the target FOV.
            GameConsole.SetCmd("r_fovMirrorBase", () => { UpdateCameraFov(); }, GameConsole.Flags.None);
        }

        private void OnDestroy()
        {
            if (m_prefs != null && m_prefs.globals != null)
            {
                m_prefs.globals.onRearviewMirrorChanged -= UpdateVisibility;
            }
            ClearCamera();
            RenderTexture.ReleaseTemporary(m_renderTarget);
        }

        protected void Update()
        {
            if (!m_camera || !m_visible.value)
            {
                return;
            }

            if (m_camera.fieldOfView != m_cameraTargetFov)
            {
                // Eases about 5 × elapsed fraction per frame, independent of time scale, and snaps
                // once within 0.1 degree.
                m_camera.fieldOfView = Mathf.Lerp(m_camera.fieldOfView, m_cameraTargetFov, Time.unscaledDeltaTime * 5);
                if (Mathf.Abs(m_camera.fieldOfView - m_cameraTargetFov) < 0.1f)
                {
                    m_camera.fieldOfView = m_cameraTargetFov;
                }
            }
        }

        public void SaveInfo()
        {
            var info = new PrefsModels.GlobalModel.RearviewMirrorInfo();
            if (m_uiCamera != null)
            {
                // Stored as viewport fractions so the layout can be converted back into screen
                // units when it is loaded.
                info.pos = m_uiCamera.ScreenToViewportPoint(m_rectTransform.localPosition);
                info.size = m_uiCamera.ScreenToViewportPoint(m_rectTransform.sizeDelta);
            }

            m_prefs.globals.rearviewMirrorInfo = info;
            m_prefs.globals.Save();
        }

        private void LoadInfo(PrefsModels.GlobalModel.RearviewMirrorInfo info)
        {
            // With no saved info, or a saved size of zero, the mirror falls back to the minimum
            // size near the top-left and this layout is saved at once.
            if (info == null || info.size == Vector2.zero)
            {
                m_rectTransform.sizeDelta = m_minSize;
                m_rectTransform.anchoredPosition = new Vector2(15, -15);
            
                SaveInfo();
            }
            else if (m_uiCamera != null)
            {
                m_rectTransform.localPosition = m_uiCamera.ViewportToScreenPoint(info.pos);
                m_rectTransform.sizeDelta = m_uiCamera.ViewportToScreenPoint(info.size);
            }
            ClampToWindow();
        }

        public void OnResizeOrMoveMirror()
        {
            ClampToWindow();
            ApplyRenderTarget();
        }
        
        private void ClampToWindow()
        {
            var rectSize = (m_rectTransform.parent as RectTransform).rect;
            var mirrorSize = m_rectTransform.sizeDelta;

            // Size is clamped between m_minSize and the parent rect.
            mirrorSize.x = Mathf.Clamp(mirrorSize.x, m_minSize.x, rectSize.width);
            mirrorSize.y = Mathf.Clamp(mirrorSize.y, m_minSize.y, rectSize.height);
            m_rectTransform.sizeDelta = mirrorSize;

            var localPosition = m_rectTransform.localPosition;
            // These bounds keep the mirror's rect inside the parent. The position is limited so
            // that the position plus the rect's min corner is at least the parent's min corner,
            // and likewise for the max corners.
            var bottomLeftAngle = rectSize.min - m_rectTransform.rect.min;
            var topRightAngle = rectSize.max - m_rectTransform.rect.max;
            localPosition.x = Mathf.Clamp(localPosition.x, bottomLeftAngle.x, topRightAngle.x);
            localPosition.y = Mathf.Clamp(localPosition.y, bottomLeftAngle.y, topRightAngle.y);
            m_rectTransform.localPosition = localPosition;
        }
    }
}
