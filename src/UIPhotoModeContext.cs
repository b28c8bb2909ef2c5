/*
 * Runs photo mode. Activation switches to the photo-session camera, spawns a logo overlay canvas
 * and binds 0..1 slider properties for field of view, height and tilt, which are mapped into fixed
 * ranges and pushed to the camera. LateUpdate passes input offsets to the camera every frame. A
 * shot hides the bottom panel, renders the camera offscreen with temporal anti-aliasing, stamps
 * the selected logo into the image and hands the texture to the overlay's share call. While
 * m_isCapture is set, the user actions return early.
 */
using System;
using System.Collections;
using Binding;
using Binding.Base;
using GameOverlay;
using UnityEngine;
using UnityEngine.Experimental.Rendering.HDPipeline;
using UnityEngine.UI;

public class UIPhotoModeContext : BaseBindingBehaviourTarget
{
    /// <summary>
    /// Screenshots are 1080 pixels tall; the width follows the screen's aspect ratio.
    /// </summary>
    private const int SCREENSHOT_HEIGHT = 1080;

    /// <summary>
    /// Ranges that the normalized slider values are mapped into with Lerp.
    /// </summary>
    private const float FOV_MIN = 20f;
    private const float FOV_MAX = 70f;
    private const float HEIGHT_DEFAULT = 0;
    private const float HEIGHT_MIN = -0.1f;
    private const float HEIGHT_MAX = 1;
    private const float TILT_DEFAULT = 0;
    private const float TILT_MIN = -30f;
    private const float TILT_MAX = 30f;
    
    private BoolProperty m_isCapture = new BoolProperty();
    private BoolProperty m_isPS4 = new BoolProperty();
    private BoolProperty m_canScreenshotUI = new BoolProperty();
    
    private CameraPhotoSession m_cameraPhotoSession;
    private FloatProperty m_fov = new FloatProperty();
    private FloatProperty m_height = new FloatProperty();
    /// <summary>
    /// Camera field of view read at activation; a reset maps it back into slider space.
    /// </summary>
    private float m_lastFov;
    private StringProperty m_targetName = new StringProperty();
    private FloatProperty m_tilt = new FloatProperty();
    private Camera m_camera;
    private CameraInputController m_inputController;
    /// <summary>
    /// Prefab cloned on each activation and destroyed on deactivation.
    /// </summary>
    public Canvas logoOverlayCanvasReference;
    private Canvas m_logoOverlayCanvasInstance;
    private Graphic[] m_logos;
    private IntProperty m_logo = new IntProperty();
    private Graphic m_logoCurrent;
    /// <summary>
    /// Raised on deactivation, after which all subscribers are dropped.
    /// </summary>
    public event Action onDeactivate;

    private void Awake()
    {
        m_fov.OnValueChanged += FovOnChanged;
        m_height.OnValueChanged += HeightOnChanged;
        m_tilt.OnValueChanged += TiltOnChanged;
    }

    /// <summary>
    /// Shows only the graphic at the selected index; an index outside the array hides them all.
    /// </summary>
    private void LogoPosOnChanged()
    {
        for(int i = 0; i < m_logos.Length; i++)
        {
            if(i == m_logo.value)
            {
                m_logoCurrent = m_logos[i];
                m_logoCurrent.gameObject.SetActive(true);
            }
            else
            {
                m_logos[i].gameObject.SetActive(false);
            }
        }
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        // Set to -1 before the handler is attached, so ResetCamera's later assignment of 0 is a
        // change from the stored value and selects the first logo.
        m_logo.value = -1;

        CameraSwitch.instance.ActivatePhotoSessionCamera();

        if (m_cameraPhotoSession == null)
        {
            m_cameraPhotoSession = FindObjectOfType<CameraPhotoSession>();
        }

        if (m_cameraPhotoSession != null)
        {
            m_cameraPhotoSession.ChangeTarget(CameraPhotoSession.PhotoSessionCameraTarget.Center);

            SetTargetName(CameraPhotoSession.PhotoSessionCameraTarget.Center);

            m_camera = m_cameraPhotoSession.GetComponentInChildren<Camera>();
            m_lastFov = m_camera.fieldOfView;
        }

        m_logoOverlayCanvasInstance = Instantiate(logoOverlayCanvasReference);
        // Inactive children are included so that hidden logos are found too.
        m_logos = m_logoOverlayCanvasInstance.GetComponentsInChildren<Graphic>(true);

        m_logo.OnValueChanged += LogoPosOnChanged;

        if (m_inputController == null)
        {
            m_inputController = new CameraInputController();
        }

        ShowTopPanel(ETopPanelState.Title, "");
        HideTopPanel();
        ShowHints();

        ResetCamera();

        Overlay.instance.OnPhotoMode(true);
        // Capturing the UI is enabled only on Steam or on an unknown platform.
        m_canScreenshotUI.value = Overlay.instance.GetPlatform() == UserPlatform.Id.Steam || Overlay.instance.GetPlatform() == UserPlatform.Id.Unknown;
    }


    protected override void OnDeactivate()
    {
        // The handler is removed first, so the reset below, which assigns the logo index, does not
        // touch graphics that are about to be destroyed.
        m_logo.OnValueChanged -= LogoPosOnChanged;

        HideBottomPanel();
        HideTopPanel();

        Overlay.instance.OnPhotoMode(false);

        ResetCamera();

        onDeactivate.Call();
        onDeactivate = null;
        Destroy(m_logoOverlayCanvasInstance.gameObject);

        base.OnDeactivate();
    }    

    private void ShowHints()
    {
        ShowBottomPanel(new ActionHintData
            {
                hint = LocalizationKeys.nav_hint_goto_back.Localized(), 
                type = GameInput.ActionType.NavCancelBtnB,
                action = GoToBack
            },
            new ActionHintData
            {
                hint = LocalizationKeys.reset.Localized(), 
                type = GameInput.ActionType.NavAdditional0BtnX,
                action = ResetCamera
            }
        );
    }

    public void SwitchPositionLogo()
    {
        if(m_isCapture.value)
        {
            return;
        }

        // Cycles 0, 1, 2, 3, then wraps back to 0.
        m_logo.value++;
        if (m_logo.value > 3)
        {
            m_logo.value = 0;
        }
    }

    public void MakeShot()
    {
        if(m_isCapture.value)
        {
            return;
        }

        StartCoroutine(CaptureCoroutine());
    }

    private void GoToBack()
    {
            if(m_isCapture.value)
            {
                return;
            }
        Hide();
    }

    public void NavNextPage()
    {
        if(m_isCapture.value)
        {
            return;
        }
        SetTargetName(m_cameraPhotoSession.NextTarget());
    }

    public void NavPrevPage()
    {
        if(m_isCapture.value)
        {
            return;
        }
        SetTargetName(m_cameraPhotoSession.PrevTarget());
    }

    public void ResetCamera()
    {
        if(m_isCapture.value)
        {
            return;
        }

        m_cameraPhotoSession.ChangeTarget(CameraPhotoSession.PhotoSessionCameraTarget.Center);
        SetTargetName(CameraPhotoSession.PhotoSessionCameraTarget.Center);
        m_logo.value = 0;
        // Converts defaults into slider space. Example: a starting FOV of 60 gives (60-20)/50 =
        // 0.8, height 0 gives about 0.09, and tilt 0 gives 0.5.
        m_fov.value = (m_lastFov - FOV_MIN) / (FOV_MAX - FOV_MIN);
        m_height.value = (HEIGHT_DEFAULT - HEIGHT_MIN) / (HEIGHT_MAX - HEIGHT_MIN);
        m_tilt.value = (TILT_DEFAULT - TILT_MIN) / (TILT_MAX - TILT_MIN);
    }

    private void FovOnChanged()
    {
        var fov = Mathf.Lerp(FOV_MIN, FOV_MAX, m_fov.value);
        m_cameraPhotoSession.SetFOV(fov);
    }

    private void HeightOnChanged()
    {
        var height = Mathf.Lerp(HEIGHT_MIN, HEIGHT_MAX, m_height.value);
        m_cameraPhotoSession.SetHeight(height);
    }

    private void TiltOnChanged()
    {
        var tilt = Mathf.Lerp(TILT_MIN, TILT_MAX, m_tilt.value);
        m_cameraPhotoSession.SetTilt(tilt);
    }

    private void SetTargetName(CameraPhotoSession.PhotoSessionCameraTarget target)
    {
        switch (target)
        {
            case CameraPhotoSession.PhotoSessionCameraTarget.Center:
                m_targetName.value = LocalizationKeys.photo_session_cam_target_center_caps.Localized();
                break;
            case CameraPhotoSession.PhotoSessionCameraTarget.FrontLeft:
                m_targetName.value = LocalizationKeys.photo_session_cam_target_fl_caps.Localized();
                break;
            case CameraPhotoSession.PhotoSessionCameraTarget.FrontRight:
                m_targetName.value = LocalizationKeys.photo_session_cam_target_fr_caps.Localized();
                break;
            case CameraPhotoSession.PhotoSessionCameraTarget.RearLeft:
                m_targetName.value = LocalizationKeys.photo_session_cam_target_rl_caps.Localized();
                break;
            case CameraPhotoSession.PhotoSessionCameraTarget.RearRight:
                m_targetName.value = LocalizationKeys.photo_session_cam_target_rr_caps.Localized();
                break;
        }
    }

    private void LateUpdate()
    {
        var yOffset = 0f;
        var xOffset = 0f;
        var zOffset = 0f;

        if (!UIUtils.IsPointerOverGameObject() && m_inputController != null)
        {
            // Offsets stay zero while the pointer is over UI; unscaled time keeps movement
            // independent of Time.timeScale.
            m_inputController.CalcStandalone(Time.unscaledDeltaTime, ref xOffset, ref yOffset, ref zOffset);
        }

        m_cameraPhotoSession.UpdateCameraPosition(xOffset, yOffset, zOffset);
    }

    private IEnumerator CaptureCoroutine()
    {
        m_isCapture.value = true;
        var bottomPanel = owner.Get<UIBottomPanelContext>();
        if (bottomPanel) { bottomPanel.gameObject.SetActive(false); }
        // Waits two frames after hiding the bottom panel before capturing. The panel and the flag
        // come back only after the share call's yield completes.
        yield return null;
        yield return null;
        yield return Overlay.instance.ShareScreenshot(CaptureScreen);
        if (bottomPanel) { bottomPanel.gameObject.SetActive(true); }
        m_isCapture.value = false;
    }

    private Texture2D CaptureScreen()
    {
        int height = SCREENSHOT_HEIGHT;
        // Example: a 2560x1440 screen gives a width of floor(1080 × 1.777…) = 1920.
        int width = Mathf.FloorToInt(height * ((float)Screen.width / Screen.height));

        Texture2D screen = new Texture2D(width, height, TextureFormat.RGB24, false);

        var hdrpData = m_camera.GetComponent<HDAdditionalCameraData>();

        var savedAAMode = hdrpData.antialiasing;
        // The AA mode and the camera target are swapped for the offscreen render and restored
        // right after it.
        hdrpData.antialiasing = HDAdditionalCameraData.AntialiasingMode.TemporalAntialiasing;

        RenderTexture renderTexture = RenderTexture
            .GetTemporary(width, height, 32, RenderTextureFormat.ARGB32);

        var savedCameraRenderTexture = m_camera.targetTexture;
        m_camera.targetTexture = renderTexture;

        // Rendering the same view 32 times lets temporal anti-aliasing build up history for a
        // smoother still.
        for (int i = 0; i < 32; ++i)
        {
            m_camera.Render();
        }

        m_camera.targetTexture = savedCameraRenderTexture;
        hdrpData.antialiasing = savedAAMode;

        Vector3[] corners = new Vector3[4];
        // Corners 0 and 2 are the logo's bottom-left and top-right. A null camera gives
        // overlay-canvas screen points, which are then scaled from screen to capture resolution.
        m_logoCurrent.rectTransform.GetWorldCorners(corners);

        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(null, corners[0]);
        Vector2 screenSize = RectTransformUtility.WorldToScreenPoint(null, corners[2]) - screenPos;

        Vector2 resolutionScale = new Vector2((float)width / Screen.width, (float)height / Screen.height);

        Rect subTextureRect = new Rect(screenPos.x * resolutionScale.x, screenPos.y * resolutionScale.y, screenSize.x * resolutionScale.x, screenSize.y * resolutionScale.y);

        // The pixel matrix below puts the origin at the top, so y is flipped from bottom-up screen
        // space.
        subTextureRect.y = height - subTextureRect.y - subTextureRect.height;

        RenderTexture saveActive = RenderTexture.active;
        RenderTexture.active = renderTexture;

        GL.PushMatrix();
        GL.LoadPixelMatrix(0, width, height, 0);
        Graphics.DrawTexture(subTextureRect, m_logoCurrent.mainTexture, new Rect(0, 0, 1, 1), 0, 0, 0, 0, m_logoCurrent.color * 0.5f);
        GL.PopMatrix();

        // ReadPixels copies from the active render texture, which is why it was made active above.
        // The previous one is then restored, the temporary texture released, and the newly created
        // Texture2D returned.
        screen.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        screen.Apply(false);

        RenderTexture.active = saveActive;
        RenderTexture.ReleaseTemporary(renderTexture);
        return screen;
    }
}
