/*
 * Shows the saved vinyl presets of the last used car as a list. While fewer than MaxSlotsCount
 * presets exist, a leading plus entry stands for a new slot. Selecting a preset puts its layers on
 * the 3D car through the vinyl editor and saves them in the car's visual settings. Confirming
 * opens the layer editing screen, clearing the livery first for the plus entry. FillList builds
 * the list and starts a coroutine that renders one preview per preset with a cloned main camera.
 * The garage camera's zoom and idle rotation are switched off here and restored on going back.
 */
using UnityEngine;
using VinylSystem;
using System.Collections;
using System;
using System.Collections.Generic;
using GameInput;
using DI;

public class UIVinylsContext : Binding.Base.BaseBindingBehaviourTarget
{
	public const int MaxSlotsCount = 10;

	[ContextDependency]
	GarageCar3dViewContext m_car3dView;

	Binding.ListProperty m_presetsList = new Binding.ListProperty();
	Binding.StringProperty m_slotsCount = new Binding.StringProperty();

	/// <summary>
	/// Fixed world pose for the preview camera; the preview render texture size is set below.
	/// </summary>
	[SerializeField]
	Vector3		m_renderCameraPos	= new Vector3(3.4f, 1.2f, 1.2f);

	[SerializeField]
	Vector3		m_renderCameraRot	= new Vector3(10f, -110f, 0f);

	[SerializeField]
	Vector2Int	m_textureSize		= new Vector2Int(220, 124);

	CameraRotation		m_cameraRotation;
	/// <summary>
	/// Distance from the garage camera's normal mode, put back when the garage camera is
	/// reactivated.
	/// </summary>
	float				m_cameraLastDistance;

	VinylWrapEditor		m_vinylsEditor;

	[DI.Dependency]
	GamePrefs m_prefs;

	[DI.Dependency]
	CarVisualManager m_carVisualManager;

	//##############################################################################################

	void Awake()
	{
		m_presetsList.OnSelectionChanged += OnSelectionChanged_PresetsList;
		m_presetsList.OnClick += OnClick_PresetsList;
	}

	//##############################################################################################

	protected override void OnActivate()
	{
		base.OnActivate();

		if (m_cameraRotation == null)
			m_cameraRotation = UnityEngine.Object.FindObjectOfType<CameraRotation>();

		if (m_vinylsEditor == null)
			m_vinylsEditor = VinylSystemKernel.instance.editor;

		// Must follow the CameraRotation lookup, because SetActiveGarageCamera uses
		// m_cameraRotation without a null check.
		SetActiveGarageCamera(false);
		ShowTopPanel(ETopPanelState.Title, LocalizationKeys.vinyls_title.Localized());

		m_car3dView.Set3DModelVisible(true);
		FillList();
		ShowHints();
	}

	//################################################# UTILS ######################################

	void ShowHints()
	{
		var actionHints = new List<ActionHintData>()
		{
			new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_goto_back.Localized(),
				type = ActionType.NavCancelBtnB,
				action = GoToBack,
			},
			new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_select.Localized(),
				type = ActionType.NavSelectBtnA,
				action = Selection,
			}
		};

		// The remove hint is offered only for a real preset, never for the plus entry.
		var preset = m_presetsList.GetSelected() as VinylPresetElementData;
		if (preset != null && !preset.isPlus.value)
			actionHints.Add
			(
				new ActionHintData
				{
					hint = LocalizationKeys.nav_hint_remove_slot.Localized(),
					type = ActionType.NavAdditional1BtnY,
					action = RemoveSlot,
				}
			);

		ShowBottomPanel(actionHints.ToArray());
	}

	public void FillList()
	{
		m_presetsList.Clear();

		int carId			= m_prefs.globals.lastCarId;
		var visualSettigs	= m_prefs.carSettings.GetVisualForCar(carId);
		var vinylInfo		= m_prefs.carSettings.GetVinylsInfoForCar(carId);
		var list			= vinylInfo.GetPresetsList();

		// Layers the car wears without a bound preset (preset id -1, or no presets stored) are
		// first saved as a new preset and bound, so they show up in the list.
		if (visualSettigs.vinylLayers.Count > 0)
			if (visualSettigs.vinylPresetId == -1 || list.Count == 0)
			{
				var preset = vinylInfo.CreatePreset();
				vinylInfo.AddPreset(preset);
				preset.layers.Clear();
				preset.layers.AddRange(visualSettigs.vinylLayers);
				visualSettigs.vinylPresetId = preset.id;
				m_carVisualManager.SaveVisualSettingsForCar(carId, visualSettigs);
				list = vinylInfo.GetPresetsList();
			}

		// Sorts by id, descending, so list[0] holds the largest id.
		list.Sort((x1, x2) => x2.id.CompareTo(x1.id));

		// Id -1 can remain here only when the car had no layers, because otherwise a preset was
		// just created and bound; the largest-id preset is then applied.
		if (visualSettigs.vinylPresetId == -1 && list.Count > 0)
			ApplyPreset(list[0]);

		for (var i = 0; i < list.Count; i++)
		{
			var preset = list[i];
			m_presetsList.Add(new VinylPresetElementData(preset, i));
		}

		// The plus entry goes to index 0, which shifts presets by one; the selection below matches
		// by preset id rather than by index.
		if (list.Count < MaxSlotsCount)
			m_presetsList.Insert(0, new VinylPresetElementData(null));

		// Selects the entry of the bound preset, else index 0. Index 0 is the plus entry, or the
		// largest-id preset when all slots are full. Selection fires
		// OnSelectionChanged_PresetsList, which applies the preset.
		var selection = m_presetsList.IndexOf<VinylPresetElementData>(x => x.preset != null ? x.preset.id == visualSettigs.vinylPresetId : false);

		if (selection != -1)
			m_presetsList.Selection(selection);
		else m_presetsList.Selection(0);

		StartCoroutine(RenderPreview());

		// Example: 3 presets gives "3 / 10"; the plus entry is not counted.
		m_slotsCount.value = string.Format("{0} / {1}", list.Count, MaxSlotsCount);
	}

	void SetActiveGarageCamera(bool active)
	{
		// The distance is captured only while zoom is off, so a second deactivation cannot
		// overwrite it with a zoomed value.
		if (!m_cameraRotation.useZoom)
			m_cameraLastDistance = m_cameraRotation.distanceFromCenter;

		m_cameraRotation.useZoom = !active;
		m_cameraRotation.canIdle = active;
		if (active)
			m_cameraRotation.SetDistanceFromCenter(m_cameraLastDistance);
		if (active)
			m_cameraRotation.SetIdle();
		else
			m_cameraRotation.Stop();
	}

	void ClearPreset()
	{
		int carId						= m_prefs.globals.lastCarId;
		CarVisualManager.VisualSettings vs	= m_prefs.carSettings.GetVisualForCar(carId);

		// Settings are cleared and saved before the editor runs. If the editor throws, the error
		// is only logged, and the saved state stays cleared.
		vs.vinylPresetId = -1;
		vs.vinylLayers.Clear();
		m_carVisualManager.SaveVisualSettingsForCar(carId, vs);

		try
		{
			m_vinylsEditor.StartEditLivery(m_car3dView.GetRaceCar().carModel);
			m_vinylsEditor.RemoveAllLayers();
			m_vinylsEditor.CompleteEditLivery();
		}
		catch (Exception ex)
		{
			GameLog.Print(AlertLevel.Error, "System", ex.ToString());
		}
	}

	//################################################# EVENTS #####################################

	void GoToBack()
	{
		SetActiveGarageCamera(true);

		Hide();
		owner.Push<UIDesignMenuContext>();
	}

	void Selection()
	{
		// The plus entry starts from an empty livery; a real preset keeps the layers that were
		// applied when it was selected.
		if ((m_presetsList.GetSelected() as VinylPresetElementData).isPlus.value)
			ClearPreset();

		Hide();
		owner.Push<UIVinylsEditingLayersContext>();
	}

	[GameHotkey(ActionType.NavDown)]
	void NextItem()
	{
		m_presetsList.Selection(m_presetsList.GetSelectedIndex() + 1);
	}

	[GameHotkey(ActionType.NavUp)]
	void PrevItem()
	{
		m_presetsList.Selection(m_presetsList.GetSelectedIndex() - 1);
	}

	void RemoveSlot()
	{
		// The index is captured now, so confirming removes the entry that was selected when the
		// question was shown.
		var index = m_presetsList.GetSelectedIndex();

		if (!(m_presetsList.GetByIndex(index) as VinylPresetElementData).isPlus.value)
			UIMessageBox.ShowQuestion(LocalizationKeys.window_caption_remove_slot.Localized(),
					  () => { },
					  LocalizationKeys.Cancel.Localized(),
					  () => { RemoveSlot(index); },
					  LocalizationKeys.Yes.Localized());
	}

	void RemoveSlot(int selectedIndex)
	{
		var preset = m_presetsList.GetByIndex(selectedIndex) as VinylPresetElementData;

		m_presetsList.Remove(preset);

		int carId = m_prefs.globals.lastCarId;
		var vs = m_prefs.carSettings.GetVisualForCar(carId);
		var vinylInfo = m_prefs.carSettings.GetVinylsInfoForCar(carId);

		vinylInfo.RemovePreset(preset.preset);

		var list = vinylInfo.GetPresetsList();

		// Dropping from a full list to MaxSlotsCount - 1 presets brings back the plus entry.
		// Example: 10 presets, remove one, 9 remain, so the plus entry is inserted at index 0.
		if(list.Count == MaxSlotsCount - 1)
			m_presetsList.Insert(0, new VinylPresetElementData(null));

		m_slotsCount.value = string.Format("{0} / {1}", list.Count, MaxSlotsCount);

		// If the removed entry was the last one, the entry now at the end is selected instead.
		if (selectedIndex == m_presetsList.count)
			selectedIndex--;

		// The car's livery and preset binding are cleared whichever preset was removed.
		ClearPreset();

		m_presetsList.Selection(selectedIndex);
	}

	void OnClick_PresetsList(Binding.BaseListElementData obj)
	{
		// A first click selects the entry; clicking the already selected entry confirms it like
		// the select hotkey.
		if (!obj.selected)
			m_presetsList.Selection(m_presetsList.IndexOf(obj));
		else Selection();
	}

	void OnSelectionChanged_PresetsList(Binding.BaseListElementData obj)
	{
		if (obj.selected)
		{
			// Scrolling waits one frame through the coroutine.
			StartCoroutine(Corutine_ScrollTo(m_presetsList.IndexOf(obj)));

			var preset = obj as VinylPresetElementData;

			// The plus entry applies nothing, so the car keeps its current livery until it is
			// confirmed.
			if (preset.preset != null)
				ApplyPreset(preset.preset);

			ShowHints();
		}
	}

	IEnumerator Corutine_ScrollTo(int index)
	{
		yield return null;
		m_presetsList.ScrollTo(index);
	}

	void ApplyPreset(CarVilylsInfo.VinylPreset preset)
	{
		int carId			= m_prefs.globals.lastCarId;
		var visualSettings	= m_prefs.carSettings.GetVisualForCar(carId);

		// A preset that is already bound skips the editor round trip and the save.
		if (preset.id != visualSettings.vinylPresetId)
		{
			m_vinylsEditor.StartEditLivery(m_car3dView.GetRaceCar().carModel);
			m_vinylsEditor.ReplaceAllLayers(preset.layers);
			m_vinylsEditor.CompleteEditLivery();

			visualSettings.vinylPresetId = preset.id;
			visualSettings.vinylLayers.Clear();
			visualSettings.vinylLayers.AddRange(preset.layers);

			m_carVisualManager.SaveVisualSettingsForCar(carId, visualSettings);
		}
	}

	IEnumerator RenderPreview()
	{
		// A count of one or less means only the plus entry exists, so there is nothing to render.
		if (m_presetsList.count <= 1)
			yield break;

		var renderCamera = UnityEngine.Object.Instantiate(Camera.main);
		renderCamera.transform.position = m_renderCameraPos;
		renderCamera.transform.eulerAngles = m_renderCameraRot;
		// The clone is kept inactive, so it draws only on the explicit Render calls below.
		renderCamera.gameObject.SetActive(false);

		var carModel = m_car3dView.GetRaceCar().carModel;

		int carId				= m_prefs.globals.lastCarId;
		var visualSettings		= m_prefs.carSettings.GetVisualForCar(carId);

		var oldAsyncLoading		= VinylSystemConfig.config.asyncLoading;		
		// Async loading is off during the loop. The finally block restores it and destroys the
		// camera once the loop ends or throws.
		VinylSystemConfig.config.asyncLoading = false;

		try
		{
			for (int i = 0; i < m_presetsList.count; i++)
			{
				var preset = m_presetsList.GetByIndex(i) as VinylPresetElementData;

				if (preset.preset == null)
					continue;

				var isCurrentSelected = preset.preset.id == visualSettings.vinylPresetId;

				// The bound preset is already on the car, so it is rendered as it is, with no
				// swap.
				if (!isCurrentSelected)
				{
					m_vinylsEditor.StartEditLivery(carModel);
					m_vinylsEditor.ReplaceAllLayers(preset.preset.layers);
					m_vinylsEditor.CompleteEditLivery();
				}

				// The temporary texture is released by VinylPresetElementData.OnDestroy.
				RenderTexture renderTexture = RenderTexture.GetTemporary(m_textureSize.x, m_textureSize.y, 16, RenderTextureFormat.Default);
				RenderTexture oldRenderTexture = renderCamera.targetTexture;
				renderCamera.targetTexture = renderTexture;
				renderCamera.Render();
				renderCamera.Render();
				renderCamera.targetTexture = oldRenderTexture;

				preset.m_preview.value = renderTexture;

				// Puts the saved layers back on the car so that only the preview showed the other
				// preset.
				if (!isCurrentSelected)
				{
					m_vinylsEditor.StartEditLivery(carModel);
					m_vinylsEditor.ReplaceAllLayers(visualSettings.vinylLayers);
					m_vinylsEditor.CompleteEditLivery();
				}

				// Renders one preview per frame.
				yield return null;
			}
		}
		finally
		{
			VinylSystemConfig.config.asyncLoading = oldAsyncLoading;
			Destroy(renderCamera.gameObject);
		}
	}
}

/// <summary>
/// List entry for one preset, or the plus entry when preset is null; m_index holds the preset's
/// time, decoded with DateTime.FromBinary.
/// </summary>
public class VinylPresetElementData : Binding.BaseListElementData
{
	public CarVilylsInfo.VinylPreset preset { get; private set; }

	public Binding.BoolProperty isPlus = new Binding.BoolProperty();
	Binding.StringProperty m_index = new Binding.StringProperty();

	public Binding.TextureProperty m_preview = new Binding.TextureProperty();

	public VinylPresetElementData(CarVilylsInfo.VinylPreset preset, int index = -1)
	{
		this.preset = preset;
		if (preset != null)
			m_index.value = System.DateTime.FromBinary(preset.time).ToString();
		isPlus.value = preset == null;
	}
	public override void OnDestroy()
	{
		base.OnDestroy();
		// Releases the temporary texture that RenderPreview assigned as the preview.
		if (m_preview.value is RenderTexture)
			RenderTexture.ReleaseTemporary(m_preview.value as RenderTexture);
	}
}
