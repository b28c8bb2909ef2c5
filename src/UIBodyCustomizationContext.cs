/*
 * Runs the body-customization screen for the car last chosen in the garage. It builds a category
 * list, drills into groups and then parts, previews the highlighted part on the 3D car, and mounts
 * or sells it. Two copies of the car's visual settings are kept. m_previewSettings holds what is
 * shown while browsing; m_currentSettings holds what is saved through CarVisualManager, and
 * mounting copies wheel and kit-wheel fields across before each save. OnActivate must run first,
 * because it loads the car, shop info and settings that every later call reads. Leaving through
 * GoToBack gathers still-locked previewed items into one purchase dialog, and OnDeactivate commits
 * previewed parts only when none is locked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Binding;
using Binding.Base;
using UI.Unlock;
using Customization;
using DB;
using DB.Meta;
using DI;
using GameInput;
using UnityEngine.UI;
using UI.Unlock.Items;
using UnityEngine;

public class UIBodyCustomizationContext : BaseBindingBehaviourTarget
{
	/// <summary>
	/// Selects which row receives left, right and submit input: the category row or the parts row.
	/// </summary>
	public enum NavigationMode
	{
		Categories,
		Parts
	}

	/// <summary>
	/// Stored as an int in wheelMode, so the numeric values matter. GetInstalledPart treats 1 as
	/// Rear, and ToggleWheelMode cycles 0 to 2.
	/// </summary>
	public enum WheelMode
	{
		Forward,
		Rear,
		All
	}

	public GamePrefs prefs { get; private set; }

	/// <summary>
	/// Every assignment, even of the same value, runs SelectionInstalledPart. Code that writes
	/// m_navMode directly (OnActivate, NavigationDown) skips that re-selection on purpose.
	/// </summary>
	public NavigationMode navMode
	{
		get => m_navMode;
		set
		{
			m_navMode = value;
			SelectionInstalledPart();
		}
	}

	public BodyCategoryItem selectedCategory => m_categories[m_categoryIndexSelected];

	/// <summary>
	/// Returns null when the list is empty or the index is -1, the value ClearPartsSelection
	/// leaves.
	/// </summary>
	public BodyPartItem selectedPart
	{
		get
		{
			if (m_parts.Count <= 0 || m_partIndexSelected < 0)
			{
				return null;
			}
			return m_parts[m_partIndexSelected];
		}
	}

	/// <summary>
	/// While true, Update drives the car's brake with a sine wave so the stop lights pulse. Setting
	/// it false zeroes the brake so the lights do not stay lit, which requires m_car3dView to still
	/// return a race car.
	/// </summary>
	public bool shineStops
	{
		get => m_shineStops;
		set
		{
			m_shineStops = value;
			if (!value)
			{
				m_car3dView.GetRaceCar().carX.brake = 0f;
			}
		}
	}

	/// <summary>
	/// Starts at All, so a wheel pick applies to both axles until ToggleWheelMode changes it.
	/// </summary>
	public readonly Property<int> wheelMode = new IntProperty((int)WheelMode.All);

	public readonly Property<bool> isWheelMode = new BoolProperty();

	public readonly Property<bool> useKitWheels = new BoolProperty();

	/// <summary>
	/// True when the preview settings carry a kit front or rear wheel id. The Awake handler
	/// rebuilds the bottom panel on each change so the kit-wheel hint appears or disappears.
	/// </summary>
	public readonly Property<bool> useKitWheelsVisible = new BoolProperty();

	/// <summary>
	/// True only when both disc-diameter controllers were found and are enabled. OnWheelSizeChange
	/// does nothing while it is false.
	/// </summary>
	public readonly Property<bool> isDiskResizeable = new BoolProperty();

	/// <summary>
	/// Holds the diameter in original units, not phase. OnWheelSizeChange converts it back to a
	/// phase before storing it in the profile.
	/// </summary>
	public readonly Property<float> frontSizeCaption = new FloatProperty();

	public readonly Property<float> rearSizeCaption = new FloatProperty();

	public readonly Property<bool> isPartsMode = new BoolProperty(false);

	/// <summary>
	/// Price shown for the selected part while it is locked; 0 otherwise.
	/// </summary>
	public readonly Property<int> cost = new IntProperty();

	public readonly Property<string> DLCName = new StringProperty();

	public readonly Property<bool> BuyDLC = new BoolProperty();

	/// <summary>
	/// These names are matched against the dyno controllers and are also used as keys in the
	/// profile's controllers dictionary.
	/// </summary>
	private const string FRONT_DISC_DIAM = "front_disc_diam";
	private const string REAR_DISC_DIAM = "rear_disc_diam";

	[SerializeField]
	private BodyPartsList m_partsList;

	[SerializeField]
	private BodyCategoriesList m_categoriesList;

	public Slider frontSlider;

	public Slider rearSlider;

	[Dependency]
	private BaseModel m_db;

	[ContextDependency]
	private GarageCar3dViewContext m_car3dView;

	[Dependency]
	private CarVisualManager m_carVisualManager;

	/// <summary>
	/// Text read from, or written to, pid.txt beside the external part's prefab. Both "" and "0"
	/// make OnGUI offer Upload instead of Update.
	/// </summary>
	private string m_externalPartID = "";

	/// <summary>
	/// When not null, OnGUI draws the upload panel. OnSelectBodyPart clears it and sets it only for
	/// local external parts.
	/// </summary>
	private BodyPartItem m_externalPart;

	/// <summary>
	/// A locked DLC part that Update watches. Once its DLC is installed, its lock and buy state are
	/// refreshed and tracking stops.
	/// </summary>
	private BodyPartItem m_lastTrackedDLCItem;

	private List<BodyCategoryItem> m_categories = new List<BodyCategoryItem>();

	private List<BodyPartItem> m_parts = new List<BodyPartItem>();

	/// <summary>
	/// Remembers the last withBuy value so the useKitWheelsVisible handler can rebuild the panel
	/// with the same buttons.
	/// </summary>
	private bool useBuyButton;

	private NavigationMode m_navMode;

	private int m_carId;

	/// <summary>
	/// Browsing state. PreviewCarPart edits it freely and ApplyPreviewSettings shows it, but it is
	/// never saved directly.
	/// </summary>
	private CarVisualManager.VisualSettings m_previewSettings;

	/// <summary>
	/// Saved state. Wheels and kit fields are written by MountCarPart; body parts are written only
	/// by TryToApplyParts.
	/// </summary>
	private CarVisualManager.VisualSettings m_currentSettings;

	/// <summary>
	/// Rebuilt from m_previewSettings.parts on every NavigateCategory call. After Equip, ToPartList
	/// writes the result back into the preview part list.
	/// </summary>
	private CarPartDatabase.SlotScheme m_slotScheme;

	private ShopInfo m_shopInfo;

	private PlayerCar m_playerCar;

	/// <summary>
	/// Its controllers dictionary maps controller names to phase values.
	/// </summary>
	private ProfilesInfo.Profile m_currentProfile;

	private CarProfile.CarProfileController m_frontWheelSize;

	private CarProfile.CarProfileController m_rearWheelSize;

	private int m_categoryIndexSelected;

	/// <summary>
	/// -1 means no part is selected.
	/// </summary>
	private int m_partIndexSelected = -1;

	/// <summary>
	/// The top-level category the player entered. Its target is the part type that FillBodyPartList
	/// and GetInstalledPart filter on.
	/// </summary>
	private BodyCategoryItem m_targetedCategory;

	private RaceCar m_car;

	private bool m_shineStops;

	/// <summary>
	/// Subscriptions are made once per component lifetime, not per activation.
	/// </summary>
	private void Awake()
	{
		useKitWheelsVisible.OnValueChanged += delegate
		{
			UpdateBottomPanel(useBuyButton);
		};
		frontSizeCaption.OnValueChanged += OnWheelSizeChange;
		rearSizeCaption.OnValueChanged += OnWheelSizeChange;
	}

	/// <summary>
	/// The order matters. The car and settings must be loaded before the sliders and categories are
	/// built, and NavigateCategory(null) needs m_carId and m_previewSettings. The early return
	/// leaves the lists unbuilt when prefs or the database are missing.
	/// </summary>
	protected override void OnActivate()
	{
		base.OnActivate();
		if (m_car3dView != null)
		{
			m_car3dView.Set3DModelVisible(true);
		}
		CustomCameraPresets.instance.CameraTo(CustomizationCameraPreset.Garage);
		ShowTopPanel(ETopPanelState.Title, LocalizationKeys.customization_body.Localized());
		UpdateBottomPanel(withBuy: false);
		BringForwardByDepth();
		prefs = DependencyInjector.Resolve<GamePrefs>();
		if (prefs == null || m_db == null)
		{
			return;
		}
		m_carId = prefs.globals.lastCarId;
		m_playerCar = m_db.GetById<PlayerCar>(m_carId);
		m_shopInfo = m_db.GetById<ShopInfo>(m_carId);
		CarVisualManager.VisualSettings visualForCar = prefs.carSettings.GetVisualForCar(m_carId);
		// Two separate copies, so preview edits do not reach the saved settings until something is
		// mounted.
		m_previewSettings = visualForCar.Copy();
		m_currentSettings = visualForCar.Copy();
		m_car = m_car3dView.GetRaceCar();
		List<CarProfile.CarProfileController> controllers = m_car.profileMetaInfo.dynoInfo.controllers;
		m_currentProfile = prefs.carSettings.GetProfileInfo(m_car.profileMetaInfo.id);
		m_frontWheelSize = null;
		m_rearWheelSize = null;
		// If a controller name appears more than once, the last match wins.
		foreach (CarProfile.CarProfileController item in controllers)
		{
			if (item.name == FRONT_DISC_DIAM)
			{
				m_frontWheelSize = item;
			}

			if (item.name == REAR_DISC_DIAM)
			{
				m_rearWheelSize = item;
			}
		}
		isDiskResizeable.value = m_frontWheelSize != null && m_rearWheelSize != null && m_frontWheelSize.enabled && m_rearWheelSize.enabled;
		if (isDiskResizeable.value)
		{
			// A phase stored in the profile takes precedence. Otherwise the first changer's
			// default value is evaluated to a phase.
			if (!m_currentProfile.controllers.TryGetValue(FRONT_DISC_DIAM, out var value))
			{
				value = m_frontWheelSize.changers[0].EvaluatePhase(m_frontWheelSize.changers[0].defaultValue);
			}
			if (!m_currentProfile.controllers.TryGetValue(REAR_DISC_DIAM, out var value2))
			{
				value2 = m_rearWheelSize.changers[0].EvaluatePhase(m_rearWheelSize.changers[0].defaultValue);
			}
			// Each slider's range runs from the first to the last entry of the changer's values. A
			// list with fewer than two entries leaves the slider unchanged.
			SettingsSlider(frontSlider, m_frontWheelSize.changers[0].values);
			SettingsSlider(rearSlider, m_rearWheelSize.changers[0].values);
			// Assigning the captions can fire OnWheelSizeChange, which writes both phases back
			// into the profile and reapplies the body preview during activation.
			rearSizeCaption.value = m_rearWheelSize.changers[0].EvaluateOriginalValue(value2);
			frontSizeCaption.value = m_frontWheelSize.changers[0].EvaluateOriginalValue(value);
		}
		SetUseKitWheels(m_previewSettings.useKitWheels);
		useKitWheelsVisible.value = m_previewSettings.kitFrontWheels != 0 || m_previewSettings.kitRearWheels != 0;
		ClearBodyPartList();
		ClearPartsSelection();
		NavigateCategory(null);
		DLCName.value = "";
		BuyDLC.value = false;
		shineStops = true;
		// Written to the field directly so SelectionInstalledPart does not run at activation.
		m_navMode = NavigationMode.Categories;
	}

	/// <summary>
	/// TryToApplyParts must run before ApplyDefaultCustomization, so previewed parts that are free
	/// or owned are saved first. Clearing m_car stops Update's brake pulsing. OnPartsDeactivate
	/// then zeroes the brake through m_car3dView.
	/// </summary>
	protected override void OnDeactivate()
	{
		CustomCameraPresets.instance.CameraTo(CustomizationCameraPreset.Garage);
		TryToApplyParts();
		m_car3dView.ApplyDefaultCustomization();
		m_car3dView.Set3DModelVisible(isVisible: false);
		m_car = null;
		base.OnDeactivate();
		OnPartsDeactivate();
	}

	/// <summary>
	/// Runs every frame. It refreshes a tracked DLC part once its DLC is installed, pulses the
	/// brake, updates both lists, and returns the camera to the Garage preset on stick movement or
	/// on a touch or click outside the UI.
	/// </summary>
	private void Update()
	{
		if (m_lastTrackedDLCItem != null && !string.IsNullOrEmpty(DLCName.value) && GameOverlay.Overlay.instance.IsDLCInstalled(m_lastTrackedDLCItem.part.DLCCode))
		{
			FillLockedState(m_lastTrackedDLCItem, 0);
			UpdateCarPartBuyState(m_lastTrackedDLCItem);
			m_lastTrackedDLCItem = null;
		}
		if (m_shineStops && m_car != null)
		{
			// Time.time * 5 gives a sine period of 2π/5, about 1.26 s, with output between -1 and
			// 1.
			m_car.carX.brake = Mathf.Sin(Time.time * 5f);
		}
		UpdateLists();
		if (CustomCameraPresets.instance.currentPreset.stateType != CustomizationCameraPreset.Garage)
		{
			if (GameInput.InputManager.instance.IsLastActiveJoystickAxis2D(1, out var axis) && axis != Vector2.zero)
			{
				CustomCameraPresets.instance.CameraTo(CustomizationCameraPreset.Garage);
			}
			if (!UIUtils.IsPointerOverGameObject() && (Input.touchCount > 0 || Input.GetMouseButton(0)))
			{
				CustomCameraPresets.instance.CameraTo(CustomizationCameraPreset.Garage);
			}
		}
	}

	private void UpdateLists()
	{
		m_categoriesList.UpdateList();
		m_partsList.UpdateList();
	}

	private void SettingsSlider(Slider slider, List<float> values)
	{
		// Unity's bool conversion also treats a destroyed slider as absent.
		if ((bool)slider && values.Count > 1)
		{
			slider.minValue = values[0];
			slider.maxValue = values[values.Count - 1];
		}
	}

	public void NextFrontWheelSize()
	{
		// Moves one unit at a time; the slider clamps the value to the range set by
		// SettingsSlider.
		frontSlider.value += 1f;
	}

	public void PrevFrontWheelSize()
	{
		frontSlider.value -= 1f;
	}

	public void NextRearWheelSize()
	{
		rearSlider.value += 1f;
	}

	public void PrevRearWheelSize()
	{
		rearSlider.value -= 1f;
	}

	private void ClearCategoryList()
	{
		if (m_categories.Count != 0 || m_categoriesList.GetCount() != 0)
		{
			m_categories.Clear();
			m_categoriesList.Clear();
		}
	}

	/// <summary>
	/// Handles three cases. A null item rebuilds the top-level categories. A non-final item opens
	/// its groups, or goes straight to parts when there is only one group. A final item fills the
	/// parts list. Example: target "wheel" with groups A and B builds back (0), A (1, groupId 0), B
	/// (2, groupId 1) and selects index 1.
	/// </summary>
	public void NavigateCategory(BodyCategoryItem item)
	{
		// Rebuilt on every call so the category list reflects the parts currently previewed.
		m_slotScheme = new CarPartDatabase.SlotScheme(m_carId, m_previewSettings.parts);
		if (item == null)
		{
			isPartsMode.value = false;
			ClearCategoryList();
			foreach (string category in CarPartDatabase.GetCategories(m_slotScheme))
			{
				// The wheel category is left out while the current settings lock wheel changes.
				if (!(category == "wheel") || !m_currentSettings.lockChangeWheels)
				{
					BodyCategoryItem bodyCategoryItem = InstantiateCategory(category, GetSpriteName(category));
					bodyCategoryItem.finalTarget = false;
					bodyCategoryItem.title = LocalizationKeys.car_castomize_category_caption.FormatLocalized(category);
				}
			}
			if (m_categories.Count > 0)
			{
				// Keeps the previous category if its index is still valid; otherwise falls back to
				// the first.
				if (m_categoryIndexSelected >= 0 && m_categoryIndexSelected < m_categories.Count)
				{
					SelectCategory(m_categories[m_categoryIndexSelected]);
				}
				else
				{
					SelectCategory(m_categories[0]);
				}
			}
			m_categoriesList.RecalcList();
			return;
		}
		if (!item.finalTarget)
		{
			m_targetedCategory = item;
			// The back entry has an empty target, so clicking it returns to the top level.
			if (string.IsNullOrEmpty(item.target))
			{
				ClearBodyPartList();
				NavigateCategory(null);
				return;
			}
			List<string> groups = CarPartDatabase.GetGroups(m_carId, item.target);
			if (groups.Count == 1)
			{
				// This item is not added to either list; it only carries the single group name
				// into FillBodyPartList.
				BodyCategoryItem item2 = new BodyCategoryItem(this, groups[0])
				{
					finalTarget = true
				};
				NavigateCategory(item2);
				return;
			}
			ClearCategoryList();
			// The back entry goes first, so groups start at index 1. Each groupId is the group's
			// position in the groups list, which FillLockedState uses as the wheel price index.
			InstantiateCategory("", "_back").finalTarget = false;
			for (int i = 0; i < groups.Count; i++)
			{
				string text = groups[i];
				BodyCategoryItem bodyCategoryItem2 = InstantiateCategory(text, GetSpriteName(item.target) + "_group");
				bodyCategoryItem2.title = text;
				bodyCategoryItem2.finalTarget = true;
				bodyCategoryItem2.groupId = i;
			}
			m_categoriesList.RecalcList();
			m_categoriesList.ScrollTo(0);
			m_categoryIndexSelected = 1;
			m_categoriesList.selectedIndex = m_categoryIndexSelected;
		}
		else
		{
			FillBodyPartList(item);
		}
	}

	/// <summary>
	/// Adds to m_categories and the list widget in the same order, so an index means the same item
	/// in both.
	/// </summary>
	private BodyCategoryItem InstantiateCategory(string category, string sprite)
	{
		BodyCategoryItem bodyCategoryItem = new BodyCategoryItem(this, category, sprite);
		m_categories.Add(bodyCategoryItem);
		m_categoriesList.AddItem(bodyCategoryItem, tween: false);
		return bodyCategoryItem;
	}

	private void ClearBodyPartList()
	{
		if (m_parts.Count != 0 || m_partsList.GetCount() != 0)
		{
			m_partsList.Clear();
			m_parts.Clear();
		}
	}

	/// <summary>
	/// Parts come from the slot scheme, filtered by the targeted category's type and this item's
	/// group. SelectionInstalledPart runs after each add, so in Parts mode the selection ends on
	/// the installed part. An index of -1 scrolls to 0.
	/// </summary>
	private void FillBodyPartList(BodyCategoryItem data)
	{
		if (!(m_partsList == null))
		{
			shineStops = true;
			ClearBodyPartList();
			isPartsMode.value = true;
			isWheelMode.value = m_targetedCategory.target == "wheel";
			CarPart partById = CarPartDatabase.GetPartById(m_car3dView.selectedCarData.defaultWheelId);
			IEnumerable<CarPart> parts = CarPartDatabase.GetParts(m_slotScheme, m_targetedCategory.target, data.target);
			foreach (CarPart item in parts)
			{
				BodyPartItem partContainer = new BodyPartItem(this, item);
				m_parts.Add(partContainer);
				// A part with id 0 has no prefab of its own, so its icon comes from the car's
				// default wheel prefab.
				TakePartShot(partContainer, (item.id != 0) ? item.prefab : partById.prefab);
				FillLockedState(partContainer, data.groupId);
				SelectionInstalledPart();
			}
			m_partsList.AddRange(m_parts, tween: false);
			m_partsList.RecalcList();
			m_partsList.ScrollTo((m_partIndexSelected < 0) ? 0 : m_partIndexSelected);
			Canvas.ForceUpdateCanvases();
		}
	}

	/// <summary>
	/// Previews and selects the part, and shows the buy button when it is locked. For local
	/// external parts it then reads pid.txt: "0" opens the upload panel at once, and any other id
	/// first asks UGC whether the package belongs to the player.
	/// </summary>
	public void OnSelectBodyPart(BodyPartItem item)
	{
		if (navMode != NavigationMode.Parts)
		{
			navMode = NavigationMode.Parts;
		}
		PreviewCarPart(item);
		SelectionPart(item);
		UpdateBottomPanel(item.locked);
		m_externalPart = null;
		if (!item.part.external)
		{
			return;
		}
		ulong packetid = item.part.packetid;
		// Parts from non-local packages never open the upload panel.
		if (!CarPartDatabase.externalDatabases[packetid].isLocal)
		{
			return;
		}
		string directoryName = Path.GetDirectoryName(item.part.prefab);
		m_externalPartID = "";
		if (File.Exists(directoryName + Path.DirectorySeparatorChar + "pid.txt"))
		{
			m_externalPartID = File.ReadAllText(directoryName + Path.DirectorySeparatorChar + "pid.txt");
			if (m_externalPartID == "0")
			{
				m_externalPart = item;
				return;
			}
			// ulong.Parse throws on file text that is not a number. The panel opens only when the
			// asynchronous callback answers true.
			GameOverlay.Overlay.instance.UGC.IsMyCarPackage(ulong.Parse(m_externalPartID), delegate(bool isMy)
			{
				if (isMy)
				{
					m_externalPart = item;
				}
			});
		}
	}

	/// <summary>
	/// Cooldown in seconds after a button press. It counts down in unscaled time and is clamped at
	/// zero.
	/// </summary>
	float m_OnGUIReuseTime = 0;

	public void OnGUI()
	{
		m_OnGUIReuseTime -= Time.unscaledDeltaTime;
		if (m_OnGUIReuseTime < 0)
		{
			m_OnGUIReuseTime = 0;
		}

		if (m_externalPart == null)
		{
			return;
		}

		// A panel 250 px wide, 256 px from the top, against the right edge, with 512 px taken off
		// the screen height.
		GUILayout.BeginArea(new Rect(Screen.width - 256, 256, 250, Screen.height - 512));
		// Buttons are disabled during the cooldown or while any upload is running.
		if (m_OnGUIReuseTime > 0 || GameOverlay.Overlay.instance.UGC.IsSomethingUploading())
		{
			GUI.enabled = false;
		}
		if (m_externalPartID == "" || m_externalPartID == "0")
		{
			if (GUILayout.Button("Upload"))
			{
				m_OnGUIReuseTime = 3;
				// The path and packet id are captured now, so the callback uses click-time values
				// even if m_externalPart changes.
				string path = Path.GetDirectoryName(m_externalPart.part.prefab);
				ulong uploadPacketId = m_externalPart.part.packetid;
				GUICommonGodVoice.ShowText("Uploading " + path);
				GameOverlay.Overlay.instance.UGC.UploadCarPackage(m_playerCar.name, path, delegate(ulong id)
				{
					// A zero id is ignored. A non-zero id is stored in memory and in pid.txt, and
					// the packet is remapped, so the next draw offers Update.
					if (id != 0uL)
					{
						m_externalPartID = id.ToString();
						File.WriteAllText(path + Path.AltDirectorySeparatorChar + "pid.txt", id.ToString());
						CarPartDatabase.ReplaceExternalID(uploadPacketId, id);
					}
				});
			}
		}
		else if (GUILayout.Button("Update " + m_externalPartID))
		{
			m_OnGUIReuseTime = 3;
			string directoryName = Path.GetDirectoryName(m_externalPart.part.prefab);
			GUICommonGodVoice.ShowText("Updating " + directoryName);
			GameOverlay.Overlay.instance.UGC.UpdateCarPackage(m_playerCar.name, directoryName, ulong.Parse(m_externalPartID));
		}
		// Restores GUI.enabled so later immediate-mode GUI is not left disabled.
		GUI.enabled = true;
		GUILayout.EndArea();
	}

	/// <summary>
	/// A locked part is previewed and goes to purchase; an unlocked one is mounted at once.
	/// </summary>
	public void OnApplyBodyPart(BodyPartItem item)
	{
		if (item.locked)
		{
			PreviewCarPart(item);
			DoBuyCarPart(item);
		}
		else
		{
			MountCarPart(item.part);
		}
	}

	/// <summary>
	/// All or nothing. If any previewed part belongs to an uninstalled DLC or is locked, no parts
	/// are copied. Only the parts list is handled; wheels are saved by MountCarPart.
	/// </summary>
	public void TryToApplyParts()
	{
		bool flag = true;
		foreach (int part in m_previewSettings.parts)
		{
			CarPart partById = CarPartDatabase.GetPartById(part);
			if ((partById.DLCCode != 0 && !GameOverlay.Overlay.instance.IsDLCInstalled(partById.DLCCode)) || IsCarPartLocked(partById))
			{
				flag = false;
				break;
			}
		}
		if (flag)
		{
			m_currentSettings.parts.Clear();
			foreach (int part2 in m_previewSettings.parts)
			{
				m_currentSettings.parts.Add(part2);
			}
			SaveCurrentVisualSettings();
		}
	}

	public UI.Unlock.Items.CarPartUnlockItem MakeCarPartUnlockData(int partId, int price, int discountPrice, WheelMode mode)
	{
		CarPartUnlockItem obj = new CarPartUnlockItem
		{
			cost = new UnlockCost(price, ECurrencyType.Coins),
			discountPrice = new UnlockCost(discountPrice, ECurrencyType.Coins),
			id = partId
		};
		obj.wheelMode = mode;
		return obj;
	}

	/// <summary>
	/// Compares preview and current settings. Changed locked wheels are priced by their group's
	/// index; changed unlocked wheels are mounted on the spot. A locked wheel on both axles becomes
	/// one All entry and the rear is skipped. Example: front = rear = 7, locked → one entry for id
	/// 7, All. Locked non-DLC body parts are listed at their own price.
	/// </summary>
	public List<BaseUnlockItem> ConstructBuyList()
	{
		List<BaseUnlockItem> list = new List<BaseUnlockItem>();
		List<string> list2 = null;
		int frontWheels = m_previewSettings.frontWheels;
		int rearWheels = m_previewSettings.rearWheels;
		if (m_currentSettings.frontWheels != frontWheels)
		{
			// The group list is fetched at most once and shared by both axles.
			list2 = list2 ?? CarPartDatabase.GetGroups(m_playerCar.id, "wheel");
			CarPart partById = CarPartDatabase.GetPartById(frontWheels);
			if (IsCarPartLocked(partById))
			{
				int cost = m_shopInfo.GetWheelPrice(list2.IndexOf(partById.group));
				int discountPrice = 0;
				// Cost and discount are updated in place through ref, using the car's coins
				// factor.
				SubscriptionDiscounts.instance.GetCostAndDiscount((int)m_playerCar.coinsFactor, ref cost, ref discountPrice);
				list.Add(MakeCarPartUnlockData(frontWheels, cost, discountPrice, (frontWheels == m_previewSettings.rearWheels) ? WheelMode.All : WheelMode.Forward));
			}
			else
			{
				MountCarPart(frontWheels, WheelMode.Forward);
			}
		}
		if (m_currentSettings.rearWheels != rearWheels)
		{
			list2 = list2 ?? CarPartDatabase.GetGroups(m_playerCar.id, "wheel");
			CarPart partById2 = CarPartDatabase.GetPartById(rearWheels);
			if (IsCarPartLocked(partById2))
			{
				if (rearWheels != m_previewSettings.frontWheels)
				{
					int cost2 = m_shopInfo.GetWheelPrice(list2.IndexOf(partById2.group));
					int discountPrice2 = 0;
					SubscriptionDiscounts.instance.GetCostAndDiscount((int)m_playerCar.coinsFactor, ref cost2, ref discountPrice2);
					list.Add(MakeCarPartUnlockData(rearWheels, cost2, discountPrice2, WheelMode.Rear));
				}
			}
			else
			{
				MountCarPart(rearWheels, WheelMode.Rear);
			}
		}
		// A changed kit-wheel flag has no price and is saved directly.
		if (m_currentSettings.useKitWheels != m_previewSettings.useKitWheels)
		{
			m_currentSettings.useKitWheels = m_previewSettings.useKitWheels;
			SaveCurrentVisualSettings();
		}
		foreach (int part in m_previewSettings.parts)
		{
			CarPart partById3 = CarPartDatabase.GetPartById(part);
			if (partById3.DLCCode == GameOverlay.DLCCode.NONE && IsCarPartLocked(partById3))
			{
				int cost3 = partById3.price;
				int discountPrice3 = 0;
				SubscriptionDiscounts.instance.GetCostAndDiscount((int)m_playerCar.coinsFactor, ref cost3, ref discountPrice3);
				list.Add(MakeCarPartUnlockData(part, cost3, discountPrice3, WheelMode.Rear));
			}
		}
		return list;
	}

	/// <summary>
	/// Writes both phases even when only one caption changed, then reapplies the whole body so the
	/// new diameters show.
	/// </summary>
	public void OnWheelSizeChange()
	{
		if (isDiskResizeable.value)
		{
			m_currentProfile.controllers[FRONT_DISC_DIAM] = m_frontWheelSize.changers[0].EvaluatePhase(frontSizeCaption.value);
			m_currentProfile.controllers[REAR_DISC_DIAM] = m_rearWheelSize.changers[0].EvaluatePhase(rearSizeCaption.value);
			ApplyPreviewSettings(CarVisualManager.ApplyFlags.AllBody);
		}
	}

	public void ClearCategoriesSelection()
	{
		m_categoriesList.selectedIndex = -1;
	}

	/// <summary>
	/// Matches by reference. An unknown category leaves the index and the list selection unchanged.
	/// </summary>
	public void SelectCategory(BodyCategoryItem category)
	{
		for (int i = 0; i < m_categories.Count; i++)
		{
			if (m_categories[i] == category)
			{
				m_categoryIndexSelected = i;
				m_categoriesList.selectedIndex = i;
				break;
			}
		}
	}

	/// <summary>
	/// Clears every item's selected flag, then sets the index to -1 through SelectionPart.
	/// </summary>
	private void ClearPartsSelection()
	{
		if (m_parts.Count > 0)
		{
			foreach (BodyPartItem part in m_parts)
			{
				part.selected = false;
			}
		}
		SelectionPart(-1);
	}

	/// <summary>
	/// A part whose DLC is missing only opens the store page. Otherwise a dialog offers Buy and
	/// Cancel. Buy checks coins, marks the item unlocked, and mounts it only if the transaction
	/// succeeds. A negative discountedPrice shows the plain price; otherwise a subscription button
	/// is inserted between Buy and Cancel.
	/// </summary>
	private void DoBuyCarPart(BodyPartItem partContainer)
	{
		if (partContainer.part.DLCCode != 0 && !GameOverlay.Overlay.instance.IsDLCInstalled(partContainer.part.DLCCode))
		{
			GameOverlay.Overlay.instance.ShowBuyDLCPage(partContainer.part.DLCCode);
			return;
		}
		List<DialogButtonData> list = new List<DialogButtonData>();
		list.Add(new DialogButtonData
		{
			action = delegate
			{
				if (prefs.money.coins < partContainer.price)
				{
					GUICommonGodVoice.ShowText(LocalizationKeys.not_enough_money.Localized());
				}
				else
				{
					partContainer.locked = false;
					ECurrencyType coinsType = ECurrencyType.Coins;
					if (DependencyInjector.Resolve<TransactionManager>().TryToPerformUnlockTransaction(TransactionManager.UnlockType.CarPart, partContainer.part.id, partContainer.price, coinsType))
					{
						MountCarPart(partContainer.part);
						UpdateCarPartBuyState(partContainer);
						prefs.locks.ApplyStylishDriftAchievements();
					}
				}
			},
			text = LocalizationKeys.ShopBuy.Localized()
		});
		list.Add(new DialogButtonData
		{
			action = delegate
			{
			},
			text = LocalizationKeys.Cancel.Localized()
		});
		if (partContainer.discountedPrice < 0)
		{
			// Cancel is the last button, so its no-op action is passed as the dialog's dismiss
			// action.
			UIMessageBox.ShowDialog(LocalizationKeys.message_buy.LocalizedFormat(partContainer.price), GeneralExtensions.Last(list)?.action, list.ToArray());
		}
		else
		{
			list.Insert(1, new DialogButtonData
			{
				action = delegate
				{
					owner?.HideStackAndPush<UISubscriptionContext>();
				},
				text = LocalizationKeys.subscription_title.Localized()
			});
			UIMessageBox.ShowDialog(LocalizationKeys.buy_group_with_subscription_price.LocalizedFormat(partContainer.price, partContainer.discountedPrice), GeneralExtensions.Last(list)?.action, list.ToArray());
		}
	}

	private void OnPartsDeactivate()
	{
		shineStops = false;
	}

	/// <summary>
	/// Lock state comes from ownership. The price is the group's wheel price in wheel mode,
	/// otherwise the part's own price. Without shop info the price is 0 and discountedPrice stays
	/// untouched. A missing DLC forces a lock even on a free or owned part.
	/// </summary>
	private void FillLockedState(BodyPartItem partContainer, int groupId)
	{
		partContainer.locked = IsCarPartLocked(partContainer.part);
		if (m_shopInfo == null)
		{
			partContainer.price = 0;
		}
		else
		{
			int cost = isWheelMode.value ? m_shopInfo.GetWheelPrice(groupId) : partContainer.part.price;
			// Seed value passed through GetCostAndDiscount; DoBuyCarPart compares the result
			// against zero.
			int discountPrice = 1;
			SubscriptionDiscounts.instance.GetCostAndDiscount((int)m_car3dView.selectedCarData.coinsFactor, ref cost, ref discountPrice);
			partContainer.price = cost;
			partContainer.discountedPrice = discountPrice;
		}
		if (partContainer.part.DLCCode != 0 && !GameOverlay.Overlay.instance.IsDLCInstalled(partContainer.part.DLCCode))
		{
			partContainer.locked = true;
		}
	}

	/// <summary>
	/// A part is not locked when it is free, has id 0, is the car's default wheel, or prefs report
	/// it unlocked. Example: a 500-coin part that prefs still report as locked returns true.
	/// </summary>
	private bool IsCarPartLocked(CarPart part)
	{
		bool isFreeOrOwned = part.price == 0 || part.id == 0 || m_playerCar.defaultWheelId == part.id || !prefs.locks.GetCarPartLockState(m_carId, part.id);
		return !isFreeOrOwned;
	}

	/// <summary>
	/// In wheel mode it turns kit wheels off and sets the axle ids chosen by wheelMode. Otherwise
	/// it equips the part in the slot scheme, rewrites the preview parts and rebuilds the
	/// categories while keeping the selection, since equipping can change which categories exist.
	/// </summary>
	private void PreviewCarPart(BodyPartItem partContainer)
	{
		if (partContainer == null || partContainer.part == null)
		{
			return;
		}
		CarPart part = partContainer.part;
		if (isWheelMode.value)
		{
			SetUseKitWheels(value: false);
			switch ((WheelMode)wheelMode.value)
			{
			case WheelMode.Forward:
				m_previewSettings.frontWheels = part.id;
				break;
			case WheelMode.Rear:
				m_previewSettings.rearWheels = part.id;
				break;
			case WheelMode.All:
				m_previewSettings.frontWheels = part.id;
				m_previewSettings.rearWheels = part.id;
				break;
			}
		}
		else
		{
			m_slotScheme.Equip(part.id);
			m_slotScheme.ToPartList(m_previewSettings.parts);
			UpdatePartsNavigation(true);
		}
		CarVisualManager.ApplyFlags applyFlags = ((!isWheelMode.value) ? CarVisualManager.ApplyFlags.AllBody : CarVisualManager.ApplyFlags.WheelCap);
		ApplyPreviewSettings(applyFlags);
		UpdateCarPartBuyState(partContainer);
		useKitWheelsVisible.value = m_previewSettings.kitFrontWheels != 0 || m_previewSettings.kitRearWheels != 0;
	}

	/// <summary>
	/// Recomputes cost, DLC name and the buy-DLC flag for one item, and tracks it when it is locked
	/// behind a DLC. With a null item the text stays empty, so the short-circuit in BuyDLC never
	/// dereferences it.
	/// </summary>
	private void UpdateCarPartBuyState(BodyPartItem partContainer)
	{
		m_lastTrackedDLCItem = null;
		string text = "";
		if (partContainer != null && IsCarPartLocked(partContainer.part))
		{
			cost.value = partContainer.price;
			if (partContainer.part.DLCCode != GameOverlay.DLCCode.NONE)
			{
				text = GameOverlay.Overlay.instance.GetDLCName(partContainer.part.DLCCode);
				if (partContainer.locked)
				{
					m_lastTrackedDLCItem = partContainer;
				}
			}
		}
		else
		{
			cost.value = 0;
			if (partContainer != null && partContainer.part.DLCCode != GameOverlay.DLCCode.NONE)
			{
				text = GameOverlay.Overlay.instance.GetDLCName(partContainer.part.DLCCode);
			}
		}
		// True only when a DLC name was found and that DLC is not installed.
		BuyDLC.value = !string.IsNullOrEmpty(text) && !GameOverlay.Overlay.instance.IsDLCInstalled(partContainer.part.DLCCode);
		DLCName.value = text;
	}

	/// <summary>
	/// Keeps an existing icon. Otherwise it tries the prefab's sprite, then the sprite for the
	/// part's type.
	/// </summary>
	private void TakePartShot(BodyPartItem partUI, string prefab)
	{
		if (!(partUI.icon != null))
		{
			partUI.icon = UIUtils.LoadUISprite("NewUI/Sprites/Icons/Customization/" + prefab);
			if (!(partUI.icon != null))
			{
				partUI.icon = UIUtils.LoadUISprite("NewUI/Sprites/Icons/Customization/Categories/" + GetSpriteName(partUI.part.type));
				if (!(partUI.icon != null))
				{
					Resources.Load<GameObject>(prefab);
				}
			}
		}
	}

	private void MountCarPart(CarPart part)
	{
		if (part != null)
		{
			MountCarPart(part.id, (WheelMode)wheelMode.value);
		}
	}

	/// <summary>
	/// Wheels go straight into the current settings for the given axle or axles. Other parts are
	/// equipped in the slot scheme, with ignoreForceParts passed on, and written into the preview
	/// parts. Preview wheels then mirror the current ones, the kit fields are copied back, and
	/// everything is saved.
	/// </summary>
	private void MountCarPart(int id, WheelMode wheelMode, bool ignoreForceParts = false)
	{
		bool flag = CarPartDatabase.GetPartById(id).type == "wheel";
		if (flag)
		{
			SetUseKitWheels(value: false);
			switch (wheelMode)
			{
			case WheelMode.Forward:
				m_currentSettings.frontWheels = id;
				break;
			case WheelMode.Rear:
				m_currentSettings.rearWheels = id;
				break;
			case WheelMode.All:
				m_currentSettings.frontWheels = id;
				m_currentSettings.rearWheels = id;
				break;
			}
		}
		else
		{
			m_slotScheme.Equip(id, ignoreForceParts);
			m_slotScheme.ToPartList(m_previewSettings.parts);
		}
		m_previewSettings.frontWheels = m_currentSettings.frontWheels;
		m_previewSettings.rearWheels = m_currentSettings.rearWheels;
		// Example: mounting a wing reapplies body main, effects, animation and wheel caps;
		// mounting a wheel reapplies only the wheels and kit wheels.
		CarVisualManager.ApplyFlags applyFlags = ((!flag) ? (CarVisualManager.ApplyFlags.CarBodyMain | CarVisualManager.ApplyFlags.CarBodyFx | CarVisualManager.ApplyFlags.CarBodyAnimation | CarVisualManager.ApplyFlags.WheelCap) : (CarVisualManager.ApplyFlags.CarWheels | CarVisualManager.ApplyFlags.KitWheels));
		ApplyPreviewSettings(applyFlags);
		useKitWheelsVisible.value = m_previewSettings.kitFrontWheels != 0 || m_previewSettings.kitRearWheels != 0;
		m_currentSettings.kitFrontWheels = m_previewSettings.kitFrontWheels;
		m_currentSettings.kitRearWheels = m_previewSettings.kitRearWheels;
		m_currentSettings.useKitWheels = m_previewSettings.useKitWheels;
		SaveCurrentVisualSettings();
	}

	/// <summary>
	/// NavigateCategory(null) restores the index only when it is still in range. keepSelection
	/// reassigns the saved index unconditionally.
	/// </summary>
	private void UpdatePartsNavigation(bool keepSelection = false)
	{
		int categoryIndexSelected = m_categoryIndexSelected;
		NavigateCategory(null);
		if (keepSelection)
		{
			m_categoryIndexSelected = categoryIndexSelected;
			m_categoriesList.selectedIndex = categoryIndexSelected;
		}
	}

	private void ApplyPreviewSettings(CarVisualManager.ApplyFlags applyFlags)
	{
		m_car3dView.ApplyCustomization(applyFlags, m_previewSettings);
	}

	private void SaveCurrentVisualSettings()
	{
		m_carVisualManager.SaveVisualSettingsForCar(m_carId, m_currentSettings);
	}

	private void SetUseKitWheels(bool value)
	{
		useKitWheels.value = value;
		m_previewSettings.useKitWheels = value;
	}

	/// <summary>
	/// Hints appear in order: Back, Buy (only when withBuy is true), the kit-wheel toggle (only
	/// when kit wheels exist and wheel changes are not locked), then Select.
	/// </summary>
	private void UpdateBottomPanel(bool withBuy)
	{
		useBuyButton = withBuy;
		List<ActionHintData> list = new List<ActionHintData>();
		if (withBuy)
		{
			list.AddRange(new ActionHintData[2]
			{
				new ActionHintData
				{
					hint = LocalizationKeys.nav_hint_goto_back.Localized(),
					type = ActionType.NavCancelBtnB,
					action = GoToBack
				},
				new ActionHintData
				{
					hint = LocalizationKeys.ShopBuy.Localized(),
					type = ActionType.NavAdditional0BtnX,
					action = BuySelectedPart
				}
			});
		}
		else
		{
			list.Add(new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_goto_back.Localized(),
				type = ActionType.NavCancelBtnB,
				action = GoToBack
			});
		}
		if (useKitWheelsVisible.value && !m_previewSettings.lockChangeWheels)
		{
			list.Add(new ActionHintData
			{
				hint = LocalizationKeys.kit_wheels_customize.Localized(),
				type = ActionType.NavBtnExpand,
				action = ToggleUseKitWheels
			});
		}
		list.Add(new ActionHintData
		{
			hint = LocalizationKeys.nav_hint_select.Localized(),
			type = ActionType.NavSelectBtnA,
			action = NavigationSubmit
		});
		ShowBottomPanel(list.ToArray());
	}

	/// <summary>
	/// Reapplies with All flags because switching kit wheels affects more than the wheel caps.
	/// </summary>
	public void ToggleUseKitWheels()
	{
		SetUseKitWheels(!useKitWheels.value);
		ApplyPreviewSettings(CarVisualManager.ApplyFlags.All);
	}

	/// <summary>
	/// In wheel mode, Rear (1) matches the rear wheel id and Forward or All match the front. For
	/// body parts it returns the first part present in the preview list. No target or no match
	/// gives 0.
	/// </summary>
	private int GetInstalledPartIndex()
	{
		if (string.IsNullOrEmpty(m_targetedCategory?.target))
		{
			return 0;
		}
		if (isWheelMode.value)
		{
			for (int i = 0; i < m_parts.Count; i++)
			{
				BodyPartItem bodyPartItem = m_parts[i];
				if (wheelMode.value == 1)
				{
					if (bodyPartItem.part.id == m_previewSettings.rearWheels)
					{
						return i;
					}
				}
				else if (bodyPartItem.part.id == m_previewSettings.frontWheels)
				{
					return i;
				}
			}
		}
		else
		{
			for (int j = 0; j < m_parts.Count; j++)
			{
				BodyPartItem bodyPartItem2 = m_parts[j];
				if (m_previewSettings.parts.Contains(bodyPartItem2.part.id))
				{
					return j;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Same matching as GetInstalledPartIndex, but it returns null instead of 0 when nothing
	/// matches.
	/// </summary>
	private BodyPartItem GetInstalledPart()
	{
		if (string.IsNullOrEmpty(m_targetedCategory?.target))
		{
			return null;
		}
		if (isWheelMode.value)
		{
			foreach (BodyPartItem part in m_parts)
			{
				if (wheelMode.value == 1)
				{
					if (part.part.id != m_previewSettings.rearWheels)
					{
						continue;
					}
					return part;
				}
				if (part.part.id == m_previewSettings.frontWheels)
				{
					return part;
				}
			}
		}
		else
		{
			foreach (BodyPartItem part2 in m_parts)
			{
				if (m_previewSettings.parts.Contains(part2.part.id))
				{
					return part2;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Does nothing outside Parts mode, so the setter is harmless while browsing categories.
	/// </summary>
	public void SelectionInstalledPart()
	{
		NavigationMode navMode = m_navMode;
		if (navMode == NavigationMode.Parts)
		{
			ClearPartsSelection();
			m_partIndexSelected = GetInstalledPartIndex();
			SelectionPart(m_partIndexSelected);
		}
	}

	/// <summary>
	/// Going through the setter runs SelectionInstalledPart after the mode is already Categories,
	/// so only ClearPartsSelection changes the selection.
	/// </summary>
	[GameHotkey(ActionType.NavUp)]
	public void NavigationUp()
	{
		NavigationMode mode = m_navMode;
		if (mode == NavigationMode.Parts)
		{
			navMode = NavigationMode.Categories;
			ClearPartsSelection();
		}
	}

	/// <summary>
	/// With no parts, the mode is forced to Categories directly so no selection runs. Otherwise it
	/// clicks the category, which can rebuild the lists, switches to Parts so the installed part is
	/// selected, then clicks that part.
	/// </summary>
	[GameHotkey(ActionType.NavDown)]
	public void NavigationDown()
	{
		if (m_parts.Count == 0)
		{
			m_navMode = NavigationMode.Categories;
			return;
		}
		NavigationMode mode = m_navMode;
		if (mode == NavigationMode.Categories)
		{
			selectedCategory?.OnClick();
			navMode = NavigationMode.Parts;
			selectedPart?.OnClick();
		}
	}

	/// <summary>
	/// A part not found in m_parts selects index 0.
	/// </summary>
	public void SelectionPart(BodyPartItem part)
	{
		int index = 0;
		for (int i = 0; i < m_parts.Count; i++)
		{
			if (m_parts[i] == part)
			{
				index = i;
				break;
			}
		}
		SelectionPart(index);
	}

	public void SelectionPart(int index)
	{
		m_partsList.selectedIndex = index;
		m_partIndexSelected = index;
	}

	/// <summary>
	/// Moves right and stays on the last item. An invalid index or a single item resets to 0. For
	/// parts, the selection and buy button refresh only when there is more than one part. Example:
	/// with 3 parts at index 2, the index stays 2.
	/// </summary>
	[GameHotkey(ActionType.NavRight, false, true)]
	public void NavigationRight()
	{
		switch (m_navMode)
		{
		case NavigationMode.Categories:
			if (m_categoryIndexSelected >= 0 && m_categoryIndexSelected < m_categories.Count && m_categories.Count > 1)
			{
				m_categoryIndexSelected++;
				if (m_categoryIndexSelected >= m_categories.Count)
				{
					m_categoryIndexSelected = m_categories.Count - 1;
				}
			}
			else
			{
				m_categoryIndexSelected = 0;
			}
			m_categoriesList.selectedIndex = m_categoryIndexSelected;
			break;
		case NavigationMode.Parts:
			// Re-asserts the current index on the list widget before it moves.
			SelectionPart(m_partIndexSelected);
			if (m_partIndexSelected >= 0 && m_partIndexSelected < m_parts.Count && m_parts.Count > 1)
			{
				m_partIndexSelected++;
				if (m_partIndexSelected >= m_parts.Count)
				{
					m_partIndexSelected = m_parts.Count - 1;
				}
			}
			else
			{
				m_partIndexSelected = 0;
			}
			if (m_partIndexSelected >= 0 && m_partIndexSelected < m_parts.Count && m_parts.Count > 1)
			{
				SelectionPart(m_partIndexSelected);
				UpdateBottomPanel(m_parts[m_partIndexSelected].locked);
			}
			break;
		}
	}

	/// <summary>
	/// Mirrors NavigationRight, stopping at 0 instead of at the last item.
	/// </summary>
	[GameHotkey(ActionType.NavLeft, false, true)]
	public void NavigationLeft()
	{
		switch (m_navMode)
		{
		case NavigationMode.Categories:
			if (m_categoryIndexSelected >= 0 && m_categoryIndexSelected < m_categories.Count && m_categories.Count > 1)
			{
				m_categoryIndexSelected--;
				if (m_categoryIndexSelected < 0)
				{
					m_categoryIndexSelected = 0;
				}
			}
			else
			{
				m_categoryIndexSelected = 0;
			}
			m_categoriesList.selectedIndex = m_categoryIndexSelected;
			break;
		case NavigationMode.Parts:
			if (m_partIndexSelected >= 0 && m_partIndexSelected < m_parts.Count && m_parts.Count > 1)
			{
				m_partIndexSelected--;
				if (m_partIndexSelected < 0)
				{
					m_partIndexSelected = 0;
				}
			}
			else
			{
				m_partIndexSelected = 0;
			}
			if (m_partIndexSelected >= 0 && m_partIndexSelected < m_parts.Count && m_parts.Count > 1)
			{
				SelectionPart(m_partIndexSelected);
				UpdateBottomPanel(m_parts[m_partIndexSelected].locked);
			}
			break;
		}
	}

	/// <summary>
	/// Clicking an item goes through the same handlers as a pointer click.
	/// </summary>
	public void NavigationSubmit()
	{
		switch (navMode)
		{
		case NavigationMode.Categories:
			if (m_categoryIndexSelected >= 0 && m_categoryIndexSelected < m_categories.Count)
			{
				m_categories[m_categoryIndexSelected].OnClick();
			}
			break;
		case NavigationMode.Parts:
			if (m_partIndexSelected >= 0 && m_partIndexSelected < m_parts.Count)
			{
				m_parts[m_partIndexSelected].OnClick();
			}
			break;
		}
	}

	public void BuySelectedPart()
	{
		// Only a locked part can be bought; unlocked selections do nothing.
		if (m_partIndexSelected >= 0 && m_partIndexSelected < m_parts.Count && m_parts.Count > 0 && m_parts[m_partIndexSelected].locked)
		{
			DoBuyCarPart(m_parts[m_partIndexSelected]);
		}
	}

	/// <summary>
	/// ConstructBuyList already mounts changed unlocked wheels and saves the kit flag. An empty
	/// list leaves for the garage. A total above the player's coins offers Back or Reset, and Reset
	/// leaves without buying. Otherwise Buy runs one transaction for all ids, No leaves without
	/// buying, and Cancel stays. Example: prices 300 and 200 with discounts 240 and 160 give sum
	/// 500 and sumDiscounted 400.
	/// </summary>
	public void GoToBack()
	{
		List<BaseUnlockItem> list = ConstructBuyList();
		if (list.Count > 0)
		{
			int sum = 0;
			int sumDiscounted = 0;
			// The cast holds because ConstructBuyList adds only CarPartUnlockItem entries.
			foreach (CarPartUnlockItem item in list)
			{
				sum += item.cost.value;
				sumDiscounted += item.discountPrice.value;
			}
			if (sum > prefs.money.coins)
			{
				UIMessageBox.ShowDialog(LocalizationKeys.not_enough_money.Localized(), null, new DialogButtonData
				{
					action = null,
					text = LocalizationKeys.nav_hint_goto_back.Localized()
				}, new DialogButtonData
				{
					action = delegate
					{
						Hide();
						owner.Push<UIGarageContext>();
					},
					text = LocalizationKeys.reset.Localized()
				});
				return;
			}
			List<DialogButtonData> dialogButtons = new List<DialogButtonData>();
			dialogButtons.Add(new DialogButtonData
			{
				action = delegate
				{
					if (DependencyInjector.Resolve<TransactionManager>().TryToPerformUnlockTransactions(TransactionManager.UnlockType.CarPart, (from x in list
						select (int)((CarPartUnlockItem)x).id).ToArray(), sum, ECurrencyType.Coins))
					{
						EquipItems(list);
					}
				},
				text = LocalizationKeys.ShopBuy.Localized()
			});
			dialogButtons.Add(new DialogButtonData
			{
				action = delegate
				{
					Hide();
					owner.Push<UIGarageContext>();
				},
				text = LocalizationKeys.No.Localized()
			});
			dialogButtons.Add(new DialogButtonData
			{
				action = delegate
				{
				},
				text = LocalizationKeys.Cancel.Localized()
			});
			// While a subscription discount is active the dialog shows the plain sum with no
			// subscription button; otherwise both totals and that button appear.
			if (SubscriptionDiscounts.instance.IsActiveDiscount())
			{
				UIMessageBox.ShowDialog(LocalizationKeys.message_buy.LocalizedFormat(sum), GeneralExtensions.Last(dialogButtons)?.action, dialogButtons.ToArray());
				return;
			}
			dialogButtons.Insert(1, new DialogButtonData
			{
				action = delegate
				{
					owner?.HideStackAndPush<UISubscriptionContext>();
				},
				text = LocalizationKeys.subscription_title.Localized()
			});
			UIMessageBox.ShowDialog(LocalizationKeys.buy_group_with_subscription_price.LocalizedFormat(sum, sumDiscounted), GeneralExtensions.Last(dialogButtons)?.action, dialogButtons.ToArray());
		}
		else
		{
			Hide();
			owner.Push<UIGarageContext>();
		}
	}

	/// <summary>
	/// Mounts with ignoreForceParts set, saves, then returns to the garage screen.
	/// </summary>
	private void EquipItems(IList<BaseUnlockItem> unlockedItems)
	{
		foreach (BaseUnlockItem unlockedItem in unlockedItems)
		{
			if (unlockedItem is CarPartUnlockItem carPartUnlockItem)
			{
				MountCarPart(carPartUnlockItem.id, carPartUnlockItem.wheelMode, ignoreForceParts: true);
			}
		}
		UpdatePreviewsAndSave();
		Hide();
		owner.Push<UIGarageContext>();
	}

	private void UpdatePreviewsAndSave()
	{
		SaveCurrentVisualSettings();
	}

	/// <summary>
	/// Cycles All (2) → Forward (0) → Rear (1) → All.
	/// </summary>
	public void ToggleWheelMode()
	{
		wheelMode.value++;
		if (wheelMode.value > 2)
		{
			wheelMode.value = 0;
		}
	}

	/// <summary>
	/// Maps a part type to its icon name; any other type falls back to "part_" plus the type, so
	/// "hood" gives "part_hood". Group entries add "_group" to this name.
	/// </summary>
	private string GetSpriteName(string partType)
	{
		switch (partType)
		{
		case "wheel":
			return "part_rims";
		case "wing":
			return "part_wings";
		case "bumperfront":
			return "part_bumper_front";
		case "bumperrear":
			return "part_bumper_rear";
		case "chassis":
			return "part_body";
		case "lightsfront":
			return "part_headlights";
		case "lightsrear":
			return "part_stop";
		case "mirror":
			return "part_rearviewmirror";
		case "skirts":
			return "part_skirt";
		default:
			return "part_" + partType;
		}
	}
}
