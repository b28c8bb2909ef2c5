/*
 * Manages user-placed free-camera points and the hint texts shown while free camera mode is on.
 * OnEnable locates the scene's CameraSwitch and its follow-camera component, and every later add
 * or remove goes through both. Each point is an empty GameObject that is registered with the
 * follow camera and listed as a row in cameraList. OnActivate rebuilds the points from the
 * positions saved in GamePrefs, and OnDeactivate writes the current rows back. ShowUI and HideUI
 * swap this context with the subscribed contexts.
 */
using Binding.Base;
using System.Collections.Generic;
using DI;
using UnityEngine;
using GameInput;

public class UIFreeCamContext : BaseBindingBehaviourTarget
{
    [Dependency]
	private GamePrefs m_prefs;
	/// <summary>
	/// Contexts that ShowUI hides and HideUI re-adds when they are inactive.
	/// </summary>
	private List<BaseBindingBehaviourTarget> m_contexts = new List<BaseBindingBehaviourTarget>();
	private CameraSwitch m_mainCamera;
    private CARXFollowCamera m_cameraFollow;

    public readonly Property<string> hintMakeCam = new Property<string>();
    public readonly Property<string> hintShift = new Property<string>("Shift");
    public readonly Property<string> hintMovement = new Property<string>();
    public readonly Property<string> hintView = new Property<string>();
    public readonly Property<string> hintHideUI = new Property<string>();

    /// <summary>
    /// Running counter used to number new points. OnActivate resets it only when saved cameras are
    /// loaded.
    /// </summary>
    private int m_count;

	public CameraSwitch mainCamera => m_mainCamera;

    public FreeCamerasList cameraList;

	private void OnEnable()
	{
        m_mainCamera = FindObjectOfType<CameraSwitch>();

        if (m_mainCamera != null)
        {
            m_mainCamera.AttachUI(this);
            // Stays null when no CameraSwitch is found. The point-adding methods check
            // m_mainCamera before they use it.
            m_cameraFollow = m_mainCamera.GetComponent<CARXFollowCamera>();
        }
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        var input = DependencyInjector.Resolve<InputManager>();
        hintMakeCam.value = "Space";
        hintShift.value = "Shift";
        hintMovement.value = $"({input.GetActionBinds(ActionType.Accelerate)}, {input.GetActionBinds(ActionType.Brake)}, {input.GetActionBinds(ActionType.Turn)})";
        hintView.value = input.GetActionBinds(ActionType.FreeCamView);
        hintHideUI.value = input.GetActionBinds(ActionType.HideUI);

        var cameras = m_prefs.customCameras.GetCameras();

        if (cameras != null)
        {
            // Existing points are cleared first, so activating again rebuilds the points rather
            // than duplicating them.
            ClearCameraPoints();
            m_count = 0;

            foreach (var camera in cameras)
            {
                AddCameraPoint(camera.position, true);
            }
        }

        cameraList.RecalcList();
    }

    protected override void OnDeactivate()
    {
        // Persists the current rows, so points removed in the UI are not saved.
        m_prefs.customCameras.UpdateCameras(cameraList.items);
        base.OnDeactivate();
    }

    public void SubscribeContextUI(BaseBindingBehaviourTarget context)
	{
		m_contexts.Add(context);
	}

	public void ShowUI()
	{
		if (!owner.Get<UIFreeCamContext>().isActive)
			owner.Add<UIFreeCamContext>();

		foreach (var ctx in m_contexts)
		{
			ctx.Hide();
		}
	}

	public void HideUI()
	{
		if (owner.Get<UIFreeCamContext>().isActive)
			owner.Hide<UIFreeCamContext>();

		foreach (var ctx in m_contexts)
		{
			if (!ctx.isActive)
				ctx.owner.Add(ctx.GetType());
		}
	}

	public void HideAndAttach()
	{
        if (m_mainCamera != null)
            m_mainCamera.AttachCam();
	}

    public void AddCameraPoint(Vector3 position, bool recalcList = true)
    {
        if (m_mainCamera == null)
        {
            return;
        }
        // The counter is pre-incremented, so starting from zero the first point is named
        // "Camera_1" and has number 1.
        var name = $"Camera_{++m_count}";
        var camera = new GameObject(name);
        camera.transform.position = position;

        var item = new FreeCamItemViewModel(this, name, m_count, camera.transform.position, camera.transform);

        m_cameraFollow.AddCustomCameraPoint(item.transformCamera);
        cameraList.AddItem(item, false);

        cameraList.RecalcList();
    }

    public void AddCameraPoint(bool recalcList = true)
    {
        if (m_mainCamera == null)
        {
            return;
        }

        // Drops a new point at the main camera's current position.
        AddCameraPoint(m_mainCamera.transform.position, recalcList);
    }

    public void RemoveCameraPoint(FreeCamItemViewModel item)
    {
        m_cameraFollow.RemoveCustomCameraPoint(item.transformCamera);
        // The row is looked up by reference to find its index before removal.
        cameraList.RemoveItem(cameraList.IndexOf(item));

        Destroy(item.transformCamera.gameObject);
    }

    public void RemoveCameraPoint()
    {
        var index = cameraList.selectedIndex;
        if (index >= 0 && index < cameraList.items.Count)
            RemoveCameraPoint(cameraList.items[index]);
    }

    public void ClearCameraPoints()
    {
        // Iterates a copy, because each RemoveCameraPoint call shrinks cameraList.items.
        foreach (var item in cameraList.items.ToArray())
            RemoveCameraPoint(item);
    }

    public void OnClick(FreeCamItemViewModel item)
    {
    }
}
