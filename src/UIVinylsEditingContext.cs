/*
 * Drives the screen for moving, scaling, rotating and flipping the vinyl layer open in the editor,
 * and for leaving to the color or layer-list screens. OnActivate must run before Update, since it
 * caches the cameras, editor and input manager the per-frame code uses. Each frame while a layer
 * is edited, UpdateNavLayer applies held inputs through the editor at an accelerating speed, and
 * RefreshStats moves the selector onto the layer. A second input mode, toggled with L2, remaps the
 * shared buttons and the D-pad, and RefreshHint rebuilds the hints whenever it changes.
 */
using UnityEngine;
using VinylSystem;
using GameInput;
using Rewired;
using Binding.Base;

public class UIVinylsEditingContext : BaseBindingBehaviourTarget
{
	readonly private Binding.SpriteProperty m_categoryIcon = new Binding.SpriteProperty();
	readonly private Binding.TextureProperty m_icon = new Binding.TextureProperty();
	readonly private Binding.MaterialProperty m_previewMaterial = new Binding.MaterialProperty();
	readonly private Binding.StringProperty m_position = new Binding.StringProperty();
	readonly private Binding.StringProperty m_angle = new Binding.StringProperty();
	readonly private Binding.StringProperty m_scale = new Binding.StringProperty();
	readonly private Binding.BoolProperty m_isAddControllsMode = new Binding.BoolProperty(false);
	readonly private Binding.BoolProperty m_isSymmetry = new Binding.BoolProperty(false);
	/// <summary>
	/// 0 body only, 1 glass only, 2 both, as worked out by UpdateGroupMaskButtons from the layer's
	/// groups 0 and 1.
	/// </summary>
	readonly private Binding.IntProperty m_groupMaskState = new Binding.IntProperty();

	public bool isAddControllsMode
	{
		get => m_isAddControllsMode.value;
		set => m_isAddControllsMode.value = value;
	}

	private VinylWrapEditor m_vinylsEditor;
	private InputManager m_inputManager;
	private CameraRotation m_cameraRotation;
	/// <summary>
	/// Ramp time for held input, kept between 0.1 and 1 while input lasts and reset to 0 on an idle
	/// frame; its square scales every speed.
	/// </summary>
	private float m_accelerateInput = 0;

	/// <summary>
	/// Base rates per second at full ramp, multiplied by the ramp square and Time.deltaTime: screen
	/// movement, scale change and rotation.
	/// </summary>
	private float m_speedMove = 150;
	private float m_speedScale = 2;
	private float m_speedRotate = 180;

	private Camera m_camera;
	private Camera m_uiCamera;
	[SerializeField]
	private RectTransform m_selector;
	/// <summary>
	/// Taken on activation; only its symmetry flag is read here.
	/// </summary>
	private VinylLayer m_copyLayer;

	void Awake()
	{
		// Pushes each change of the bound symmetry flag to the editor; the handler uses
		// m_vinylsEditor, which OnActivate assigns before it first writes m_isSymmetry.
		m_isSymmetry.OnValueChanged += () =>
		{
			m_vinylsEditor.SetSymmetryToEditingLayer(m_isSymmetry.value);
		};
	}

	protected override void OnActivate()
	{
		base.OnActivate();

		// Each dependency is looked up once and kept across activations.
		if (m_camera == null)
		{
			m_camera = Camera.main;
		}

		if (m_uiCamera == null)
		{
			var cvs = GetComponentInParent<Canvas>();
			// RectTransformUtility needs a null camera for an overlay canvas, so only other canvas
			// modes supply one.
			m_uiCamera = cvs.renderMode == RenderMode.ScreenSpaceOverlay ? null : cvs.worldCamera;
		}

		if (m_vinylsEditor == null)
		{
			m_vinylsEditor = VinylSystemKernel.instance.editor;
		}

		if (m_inputManager == null)
		{
			m_inputManager = InputManager.instance;
		}

		if (m_cameraRotation == null)
		{
			m_cameraRotation = FindObjectOfType<CameraRotation>();
		}

		// Every activation starts outside add mode with the normal hints.
		isAddControllsMode = false;
		RefreshHint();

		m_copyLayer = m_vinylsEditor.editingLayer.Copy();
		m_isSymmetry.value = m_copyLayer.isSymmetry;

		UpdateGroupMaskButtons();

		FillLayer();
		// On only while this screen is active; OnDeactivate turns it off again.
		m_inputManager.ignoreDuplicateActions = true;
	}

	protected override void OnDeactivate()
	{
		m_inputManager.ignoreDuplicateActions = false;
		base.OnDeactivate();
		isAddControllsMode = false;
	}

	private void RefreshHint()
	{
		// Normal mode offers back, add-controls, color editing (only when the layer has colors, as
		// NavBtnExpand checks) and new layer. Add mode relabels the same three buttons as revert,
		// reset camera and duplicate, since the bound methods branch on isAddControllsMode.
		ShowTopPanel(ETopPanelState.Title,
		 !isAddControllsMode ? LocalizationKeys.vinyls_editing_title.Localized()
		                     : LocalizationKeys.vinyls_editing_title.Localized() + " | " + LocalizationKeys.nav_add_controlls.Localized());
		var hints = new System.Collections.Generic.List<ActionHintData>();
		if (!isAddControllsMode)
		{
			hints.Add(new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_goto_back.Localized(),
				type = ActionType.NavCancelBtnB,
				action = NavCancelBtnB
			});
			hints.Add(new ActionHintData
			{
				hint = LocalizationKeys.nav_add_controlls.Localized(),
				type = ActionType.NavAdditionalPrevBtnL2,
				action = ToggleAddControllerMode
			});
			if (m_vinylsEditor.editingLayer.colors.Length != 0)
			{
				hints.Add(new ActionHintData
				{
					hint = LocalizationKeys.nav_hint_edit_color.Localized(),
					type = ActionType.NavBtnExpand,
					action = NavBtnExpand
				});
			}
			hints.Add(new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_add_layer.Localized(),
				type = ActionType.NavAdditional0BtnX,
				action = NavAdditional0BtnX
			});
		}
		else
		{
			hints.Add(new ActionHintData
			{
				hint = LocalizationKeys.car_profile_parameter_revert.Localized(),
				type = ActionType.NavCancelBtnB,
				action = NavCancelBtnB
			});
			hints.Add(new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_reset_camera.Localized(),
				type = ActionType.NavBtnExpand,
				action = NavBtnExpand
			});
			hints.Add(new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_dublicate.Localized(),
				type = ActionType.NavAdditional0BtnX,
				action = NavAdditional0BtnX
			});
		}
		ShowBottomPanel(hints.ToArray());
	}

	private void FillLayer()
	{
		// Shows the layer's preview texture, a new preview material tinted with its colors and,
		// when a category is found, its icon; CompleteEdititing destroys the material made here.
		var layer = m_vinylsEditor.editingLayer;
		if (layer is not null)
		{
			var meta = Singleton<VinylMetaProvider>.instance.meta.GetVinylById(layer.rawId);
			m_icon.value = VinylSystemKernel.LoadPreviewTexture(meta.texturePath);
			m_previewMaterial.value = VinylSystemKernel.CreatePreviewMaterial();
			VinylSystemKernel.SetupPreviewMaterial(m_previewMaterial.value, layer.colors);

			var metaCategpry = Singleton<VinylMetaProvider>.instance.meta.GetCategoryByVinylId(layer.rawId);
			if (metaCategpry is not null)
			{
				m_categoryIcon.value = VinylMetaProvider.LoadCategorySprite(metaCategpry.icon);
			}
		}
	}

	private void CompleteEdititing()
	{
		// Confirm and NavCancelBtnB both end the edit through here, so either button finishes the
		// edit the same way.
		Destroy(m_previewMaterial.value);

		m_vinylsEditor.CompleteEditLayer();
	}

	public void Confirm()
	{
		CompleteEdititing();

		Hide();
		owner.Push<UIVinylsEditingLayersContext>();
	}

	public void NavCancelBtnB()
	{
		// In add mode B only leaves that mode and stays on this screen.
		if (isAddControllsMode)
		{
			ToggleAddControllerMode();
			return;
		}

		CompleteEdititing();

		Hide();
		owner.Push<UIVinylsEditingLayersContext>();
	}

	public void NavBtnExpand()
	{
		if (isAddControllsMode)
		{
			// Turns the camera toward the layer's world rotation, passing 0.2 to RotateToPosition.
			var layerRotation = m_vinylsEditor.GetWorldSpaceRotationOfEditingLayer();
			m_cameraRotation.RotateToPosition(layerRotation, 0.2f);
		}
		else
		{
			// Same check as the color hint in RefreshHint, so a layer with no color slots never
			// opens the color screen.
			if (m_vinylsEditor.editingLayer.colors.Length != 0)
			{
				Hide();
				owner.Push<UIVinylsEditingColorContext>();
			}
		}
	}

	public void NavAdditional0BtnX()
	{
		if (isAddControllsMode)
		{
			// Duplicates the layer and switches editing to the duplicate.
			m_vinylsEditor.StartEditLayer(m_vinylsEditor.DuplicateEditingLayer());
			GUICommonGodVoice.ShowText(LocalizationKeys.dublicate_layer.Localized(), 3);
		}
		else
		{
			CreateLayer();
		}
	}

	public void CreateLayer()
	{
		// At the layer limit only a notice is shown; otherwise the layer list screen is pushed and
		// asked to create the layer.
		if (m_vinylsEditor.IsMaxCountLayers())
		{
			GUICommonGodVoice.ShowText(LocalizationKeys.vinyls_max_layers.Localized(), 3);
		}
		else
		{
			Hide();
			owner.Push<UIVinylsEditingLayersContext>().CreateLayer();
		}
	}

	public void NavDPadRight()
	{
		// Outside add mode D-pad right toggles the vertical flip and left the horizontal; in add
		// mode these buttons scale instead, in NavScaleLayer.
		if (!isAddControllsMode)
		{
			m_vinylsEditor.SetFlipToEditingLayer(false, !m_vinylsEditor.editingLayer.isVerticalFlip);
			GUICommonGodVoice.ShowText(LocalizationKeys.flip_layer.Localized(), 3);
		}
	}

	public void NavDPadLeft()
	{
		if (!isAddControllsMode)
		{
			m_vinylsEditor.SetFlipToEditingLayer(true, !m_vinylsEditor.editingLayer.isHorizontalFlip);
			GUICommonGodVoice.ShowText(LocalizationKeys.flip_layer.Localized(), 3);
		}
	}

	public void ToggleSymmetryLayer()
	{
		// Toggles in the editor first, then copies the layer's flag into m_isSymmetry; that write
		// runs the Awake handler, which sets the same value again.
		m_vinylsEditor.SetSymmetryToEditingLayer(!m_vinylsEditor.editingLayer.isSymmetry);
		m_isSymmetry.value = m_vinylsEditor.editingLayer.isSymmetry;
		GUICommonGodVoice.ShowText(m_isSymmetry.value ? LocalizationKeys.layer_symmetry_on.Localized() : LocalizationKeys.layer_symmetry_off.Localized(), 3);
	}

	public void GroupMaskButtonClickHandler()
	{
		int newGroup = m_vinylsEditor.editingLayer.groupMask;
		// Steps the mask through 1, 2 and -1: 0 or -1 becomes 1, a mask with bit 2 set becomes -1,
		// any other is shifted left. The notice then comes from m_groupMaskState, recomputed from
		// the layer, not from newGroup.
		if ((newGroup == 0) || (newGroup == -1))
		{
			newGroup = 1;
		}
		else if ((newGroup & 2) != 0)
		{
			newGroup = -1;
		}
		else
		{
			newGroup <<= 1;
		}

		m_vinylsEditor.SetGroupMaskToEditingLayer(newGroup);
		UpdateGroupMaskButtons();

		var groupMaskStateLocalization = string.Empty;
		switch(m_groupMaskState.value)
		{
			case 0:
				groupMaskStateLocalization = LocalizationKeys.layer_groupmask_body.Localized();
				break;
			case 1:
				groupMaskStateLocalization = LocalizationKeys.layer_groupmask_glass.Localized();
				break;
			case 2:
				groupMaskStateLocalization = LocalizationKeys.layer_groupmask_all.Localized();
				break;
		}

		GUICommonGodVoice.ShowText(groupMaskStateLocalization, 3);
	}

	private void ToggleAddControllerMode()
	{
		isAddControllsMode = !isAddControllsMode;

		RefreshHint();
	}

	private void Update()
	{
		// Transform input is read only while the editor reports both livery and layer editing.
		if (m_vinylsEditor.isLiveryEditing && m_vinylsEditor.isLayerEditing)
		{
			UpdateNavLayer();
		}
	}

	private void RefreshStats()
	{
		if (m_vinylsEditor.editingLayer == null)
		{
			return;
		}

		Vector2 pos = m_vinylsEditor.GetScreenSpacePositionOfEditingLayer(m_camera);

		Vector2 pos2;
		// Converts the layer's screen point into the selector parent's local space with the UI
		// camera, placing the selector over the layer.
		RectTransformUtility.ScreenPointToLocalPointInRectangle((m_selector.parent as RectTransform), pos, m_uiCamera, out pos2);
		m_selector.anchoredPosition = pos2;
	}

	private bool NavScaleLayer(float coefSpeed)
	{
		Vector2 dir = Vector2.zero;

		// Only the first held D-pad direction in the order down, up, right, left counts. Outside
		// add mode up and down scale both axes and right or left give nothing; in add mode each
		// direction scales one axis.
		if (m_inputManager.IsActionHold(ActionType.NavDPadDown))
		{
			if (isAddControllsMode)
			{
				dir = Vector2.down;
			}
			else
			{
				dir = Vector2.one * -1f;
			}
		}
		else if (m_inputManager.IsActionHold(ActionType.NavDPadUp))
		{
			if (isAddControllsMode)
			{
				dir = Vector2.up;
			}
			else
			{
				dir = Vector2.one;
			}
		}
		else
		if (m_inputManager.IsActionHold(ActionType.NavDPadRight))
		{
			if (isAddControllsMode)
			{
				dir = Vector2.right;
			}
		}
		else
		if (m_inputManager.IsActionHold(ActionType.NavDPadLeft))
		{
			if (isAddControllsMode)
			{
				dir = Vector2.left;
			}
		}
		if (dir != Vector2.zero)
		{
			// Delta is dir * ramp² * deltaTime * 2, trimmed so neither axis ends below 0.09: scale
			// 0.1 with a delta of -0.05 becomes -0.01. Any held direction returns true, even with
			// no change left, which keeps the ramp going.
			var scaleVec = dir * coefSpeed * Time.deltaTime * m_speedScale;
			var currScale = m_vinylsEditor.editingLayer.scale;
			if ((currScale.x + scaleVec.x) > float.MaxValue)
			{
				scaleVec.x = float.MaxValue - currScale.x;
			}
			if ((currScale.x + scaleVec.x) < 0.09f)
			{
				scaleVec.x = 0.09f - currScale.x;
			}
			if ((currScale.y + scaleVec.y) > float.MaxValue)
			{
				scaleVec.y = float.MaxValue - currScale.y;
			}
			if ((currScale.y + scaleVec.y) < 0.09f)
			{
				scaleVec.y = 0.09f - currScale.y;
			}
			m_vinylsEditor.ScaleEditingLayer(scaleVec, 0.09f, float.MaxValue, true);
			return true;
		}
		return false;
	}

	private void UpdateNavLayer()
	{
		//NOTE: prevent toggle by double hotkey BtnL2 left and right triggers on PS
		if (ReInput.controllers.GetLastActiveControllerType() == ControllerType.Joystick)
		{
			// Leaving add mode fires on L2 release for gamepads and on press otherwise.
			if (isAddControllsMode && m_inputManager.IsActionReleased(ActionType.NavAdditionalPrevBtnL2))
			{
				ToggleAddControllerMode();
			}
		}
		else
		{
			if (isAddControllsMode && m_inputManager.IsActionPressed(ActionType.NavAdditionalPrevBtnL2))
			{
				ToggleAddControllerMode();
			}
		}

		// Ramp grows by deltaTime within 0.1 to 1 and is squared, so speed starts at 1% and
		// reaches full after about 0.9 s of steady input; a ramp of 0.5 gives 0.25.
		m_accelerateInput = Mathf.Clamp(m_accelerateInput + Time.deltaTime, 0.1f, 1f);
		float coefSpeed =  Mathf.Pow(m_accelerateInput, 2f);
		// Set when a frame has no rotation or scaling; stick or key movement clears it, and if it
		// stays set the ramp drops to 0.
		bool flag = false;
		if (m_inputManager.IsActionHold(ActionType.NavNextPage))
		{
			// Next page rotates by a negative angle and previous page by a positive one, 180 per
			// second at full ramp.
			m_vinylsEditor.RotateEditingLayer(- m_speedRotate * coefSpeed * Time.deltaTime);
		}
		else if (m_inputManager.IsActionHold(ActionType.NavPrevPage))
		{
			m_vinylsEditor.RotateEditingLayer(m_speedRotate * coefSpeed * Time.deltaTime);
		}
		else if (!NavScaleLayer(coefSpeed))
		{
			flag = true;
		}

		// The right mouse button puts the layer under the pointer and aligns it to the camera;
		// this branch leaves flag alone, so mouse placement alone lets the ramp reset.
		if (Input.GetMouseButton(1))
		{
			Vector2 mousePos = UnityExtensions.GetFirstTouchOrMousePosition();
			m_vinylsEditor.SetScreenSpacePositionToEditingLayer(m_camera, mousePos);

			RotateLayerFromCamera();
		}
		else
		{
			Vector2 axis = Vector2.zero;
			// Gamepads use the first 2D axis of the last active joystick; otherwise held keys add
			// up, so opposite keys cancel and a diagonal gives (1, 1).
			if (ReInput.controllers.GetLastActiveControllerType() == ControllerType.Joystick)
			{
				var joystick = ReInput.controllers.GetLastActiveController<Joystick>();
				axis = joystick.GetAxis2D(0);
			}
			else
			{
				if (m_inputManager.IsActionHold(ActionType.NavRight))
				{
					axis.x++;
				}
				if (m_inputManager.IsActionHold(ActionType.NavLeft))
				{
					axis.x--;
				}
				if (m_inputManager.IsActionHold(ActionType.NavUp))
				{
					axis.y++;
				}
				if (m_inputManager.IsActionHold(ActionType.NavDown))
				{
					axis.y--;
				}
			}


			if (axis.sqrMagnitude > 0)
			{
				Vector2 screenPos = m_vinylsEditor.GetScreenSpacePositionOfEditingLayer(m_camera);
				// Movement is in screen space: 150 × ramp² × deltaTime added to the layer's screen
				// position.
				screenPos += axis * coefSpeed * Time.deltaTime * m_speedMove;
				m_vinylsEditor.SetScreenSpacePositionToEditingLayer(m_camera, screenPos);
				flag = false;
			}
		}
		// Holding R2 keeps aligning the layer to the camera every frame.
		if (m_inputManager.IsActionHold(ActionType.NavAdditionalNextBtnR2))
		{
			RotateLayerFromCamera();
		}
		if (flag)
		{
			m_accelerateInput = 0;
		}

		RefreshStats();
	}

	public void RotateLayerFromCamera()
	{
		m_vinylsEditor.SetRotationToEditingLayer(m_camera.transform.rotation);
	}

	private void UpdateGroupMaskButtons()
	{
		// Only group 0 gives state 0, only group 1 gives 1, both give 2; with neither enabled the
		// previous state stays.
		var bodyEnable = m_vinylsEditor.editingLayer.IsGroupEnabled(0);
		var glassEnble = m_vinylsEditor.editingLayer.IsGroupEnabled(1);

		if (bodyEnable && !glassEnble)
		{
			m_groupMaskState.value = 0;
			return;
		}

		if (!bodyEnable && glassEnble)
		{
			m_groupMaskState.value = 1;
			return;
		}

		if (bodyEnable && glassEnble)
		{
			m_groupMaskState.value = 2;
		}
	}
}
