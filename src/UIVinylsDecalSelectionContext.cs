/*
 * Lets the player pick a decal for a vinyl layer from category tabs and a grid of vinyls. On
 * activation the category list is built once from the vinyl meta. A category is then chosen from
 * the layer being edited, the layer selected on the layers screen, or the previous selection.
 * Select either swaps the decal of an existing layer or creates a new layer at screen centre,
 * turned to match the camera's view. It then hides this screen and pushes the editing screen after
 * 0.1 s. Categories tied to an uninstalled DLC show a buy hint and open a DLC dialog instead.
 */
using UnityEngine;
using VinylSystem;
using System.Collections.Generic;
using GameInput;
using DI;

public class UIVinylsDecalSelectionContext : Binding.Base.BaseBindingBehaviourTarget
{
	Binding.ListProperty m_vinylsList = new Binding.ListProperty();
	Binding.ListProperty m_categorysList = new Binding.ListProperty();

	/// <summary>
	/// Vinyls are laid out in columns of ROWS items: index / ROWS is the column and index % ROWS
	/// the row, which the Nav hotkeys rely on.
	/// </summary>
	const int ROWS = 3;

	VinylWrapEditor m_vinylEditor;
	Camera m_camera;

	//##############################################################################################

	private void Awake()
	{
		m_vinylsList.multiSelection = false;
		m_categorysList.multiSelection = false;
		m_categorysList.OnClick += OnClickItem;
		m_vinylsList.OnClick += OnClickItem;
		m_vinylsList.OnSelectionChanged += (x) => { if (x.selected) { SoundController.Play2DUISound(SoundSample.VinylSelect, 0.1f, 0.1f); } };
	}

	//##############################################################################################

	protected override void OnActivate()
	{
		base.OnActivate();

		m_vinylEditor = VinylSystemKernel.instance.editor;

		if (m_camera == null)
			m_camera = Camera.main;

		ShowTopPanel(ETopPanelState.Title, string.Empty);
		HideTopPanel();

		owner.Get<UIBottomPanelContext>().BringForwardByDepth();

		FillCategoriesList();
	}

	void UpdateBottomHotkeys(int index)
	{
		var data = m_categorysList.GetByIndex(index) as VinylCategoryListElementData;
		// The buy hint is shown only when the category has a nonzero DLC code and that DLC is not
		// installed.
		UpdateBottomPanel((int)data.dlcCode != 0 && GameOverlay.Overlay.instance.IsDLCInstalled(data.dlcCode) == false);
	}

	void UpdateBottomPanel(bool buyBtn = false)
	{
		ShowBottomPanel(
			new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_goto_back.Localized(),
				type = ActionType.NavCancelBtnB,
				action = GoToBack,
			},
			new ActionHintData
			{
				hint = buyBtn ? LocalizationKeys.nav_hint_buy.Localized() : LocalizationKeys.nav_hint_select.Localized(),
				type = ActionType.NavSelectBtnA,
				action = Select,
			}
		);
	}

	void OnClickItem(Binding.BaseListElementData data)
	{
		// Clicking the selected vinyl confirms it; clicking anything unselected only selects it,
		// and a selected category does nothing.
		if (data.selected)
		{
			if (data is VinylListElementData)
				Select();
		}
		else
		{
			if (data is VinylCategoryListElementData)
				SelectCategory(m_categorysList.IndexOf(data));
			else if (data is VinylListElementData)
				SelectVinyl(m_vinylsList.IndexOf(data));
		}
	}

	void FillVinylsList(IEnumerable<Binding.BaseListElementData> vinyls)
	{
		// Clears the old selection flags before swapping the contents, then selects the first
		// vinyl.
		m_vinylsList.SelectionAll(false);
		m_vinylsList.value = vinyls;
		SelectVinyl(0);
	}

	void FillCategoriesList()
	{
		// Built only once; later activations just refresh each existing entry.
		if (m_categorysList.count == 0)
		{
			foreach (var item in VinylMetaProvider.instance.meta.categorys)
			{
				if (item.id != -1)
				{
					m_categorysList.Add(
						new VinylCategoryListElementData(
							VinylMetaProvider.LoadCategorySprite(item.icon),
							item.name,
							item.id,
							item.dlcCode) { sort = item.sort });
				}
			}

			m_categorysList.Sort();
		}
		else
		{
			for (int i = 0; i < m_categorysList.count; i++)
				(m_categorysList[i] as VinylCategoryListElementData).UpdateData();
		}

		// Priority: the layer being edited, then the layer chosen on the layers screen, then the
		// current or first category.
		if (m_vinylEditor.editingLayer != null)
			SelectByRawId(m_vinylEditor.editingLayer.rawId);
		else
		{
			var layerRawId = owner.Get<UIVinylsEditingLayersContext>().selectedRawId;

			// A negative id means no layer is chosen; otherwise SelectByRawId does the work and
			// this method returns early.
			if (layerRawId >= 0)
			{
				SelectByRawId(layerRawId);
				return;
			}

			if (m_categorysList.GetSelected() == null)
				SelectCategory(0);
			else SelectCategory(m_categorysList.GetSelectedIndex());
		}
	}

	void SelectByRawId(int rawId)
	{
		var meta = VinylMetaProvider.instance.meta.GetCategoryByVinylId(rawId);
		if (meta != null)
		{
			// A different category is selected one frame later through the coroutine. If it is
			// already shown, only the hotkeys refresh and the vinyl list is kept. An unknown id
			// changes nothing.
			var tagetIndex = m_categorysList.IndexOf<Binding.BaseIdentifiedListElementData>(x => x.id == meta.id);
			var selectedIndex = m_categorysList.GetSelectedIndex();
			if (selectedIndex != tagetIndex)
				StartCoroutine(CoroutineSelectCategory(tagetIndex));
			else UpdateBottomHotkeys(selectedIndex);
		}
	}

	System.Collections.IEnumerator CoroutineSelectVinyl(int index)
	{
		yield return null;
		SelectVinyl(index);
	}

	System.Collections.IEnumerator CoroutineSelectCategory(int index)
	{
		yield return null;
		SelectCategory(index);
	}

	void SelectCategory(int index)
	{
		// Out-of-range indices are ignored, so Next or Prev at either end does nothing.
		if (index >= 0 && index < m_categorysList.count)
		{
			m_categorysList.Selection(index);
			m_categorysList.ScrollTo(index);
			var category = m_categorysList.GetByIndex(index) as VinylCategoryListElementData;

			UpdateBottomHotkeys(index);

			FillVinylsList(category.GetVinylsElements());
		}
	}

	void SelectVinyl(int index)
	{
		if (index >= 0 && index < m_vinylsList.count)
		{
			m_vinylsList.Selection(index);
			m_vinylsList.ScrollTo(index);
		}
	}

	void GoToBack()
	{
		Hide();
		if (m_vinylEditor.editingLayer != null)
			owner.Push<UIVinylsEditingContext>();
		else
			owner.Push<UIVinylsEditingLayersContext>();
	}

	void Select()
	{
		var category = m_categorysList.GetSelected() as VinylCategoryListElementData;

		if (category == null)
			return;

		if ((int)category.dlcCode != 0 && !GameOverlay.Overlay.instance.IsDLCInstalled(category.dlcCode))
		{
			UIMessageBox.ShowDLCDialog(owner, LocalizationKeys.no_dlc_vinyl_apply.Localized(), category.dlcCode);
			return;
		}

		var vinyl = m_vinylsList.GetSelected() as VinylListElementData;

		if (vinyl != null)
		{
			var editLayersContext = owner.Get<UIVinylsEditingLayersContext>();
			var shouldReplace = editLayersContext.mustReplace;
			var reverdtIndex = editLayersContext.revertSelectedLayerIndex;
			// Replacing reuses the layer at reverdtIndex - 1 and swaps only its decal id, keeping
			// its placement. mustReplace is then cleared, so this happens once.
			if (reverdtIndex >= 0 && shouldReplace)
			{
				m_vinylEditor.StartEditLayer(m_vinylEditor.GetLayer(reverdtIndex - 1));

				m_vinylEditor.SetRawIdToEditingLayer(vinyl.id);

				editLayersContext.mustReplace = false;
			}
			else
			{

				var layer = m_vinylEditor.CreateNewLayer(vinyl.id);

				if (reverdtIndex >= 0)
					m_vinylEditor.MoveLayer(layer, reverdtIndex);

				// Screen centre lowered by 5% of the height; for example, 1920x1080 gives (960,
				// 486).
				var centerScreenPos = new Vector2(Screen.width, Screen.height) * 0.5f + Vector2.down * Screen.height * 0.05f;
				Vector3 camEuls = m_camera.transform.eulerAngles;
				Vector3 forward = Vector3.zero;
				// Yaw 225–315 with pitch under 45 projects along -X, and yaw 45–135 along +X.
				// Otherwise, a pitch over 20 projects mostly downward with a tenth of the camera's
				// forward, and any other view uses the camera's forward.
				if (camEuls.y > 225f && camEuls.y < 315f && camEuls.x < 45f)
				{
					forward = Vector3.left; //Left
				}
				else if (camEuls.y > 45f && camEuls.y < 135f && camEuls.x < 45f)
				{
					forward = Vector3.right;//Right
				}
				else if (camEuls.x > 20f)
				{

					forward = m_camera.transform.forward * 0.1f;
					forward.y = -1f;
					forward.Normalize();
				}
				else
				{
					forward = m_camera.transform.forward;
				}

				m_vinylEditor.StartEditLayer(layer);

				m_vinylEditor.SetScreenSpacePositionToEditingLayer(m_camera, centerScreenPos);
				m_vinylEditor.SetRotationToEditingLayer(Quaternion.LookRotation(forward));
				m_vinylEditor.ScaleEditingLayer(0.7f, 0, float.MaxValue, false);
				SoundController.Play2DUISound(SoundSample.VinylCreate, 0.1f, 1);
			}
		}

		Hide();

		// The editing screen is pushed 0.1 s after this screen hides.
		TimeController.AddCallback(0.1f, () => { owner.Push<UIVinylsEditingContext>(); });
	}

	//################################################# EVENTS #####################################

	[GameHotkey(ActionType.NavNextPage)]
	public void NextCategory()
	{
		SelectCategory(m_categorysList.GetSelectedIndex() + 1);
	}

	[GameHotkey(ActionType.NavPrevPage)]
	public void PrevCategory()
	{
		SelectCategory(m_categorysList.GetSelectedIndex() - 1);
	}

	[GameHotkey(ActionType.NavRight, true)]
	void NavRight()
	{
		int start = m_vinylsList.GetSelectedIndex();
		// Example with 7 vinyls: from index 4, 7 is out of range and is clamped to 6, which is in
		// a new column, so it moves there. From 6 the clamp stays in the same column, so nothing
		// happens.
		int t = start + ROWS;

		if (t < m_vinylsList.count)
		{
			SelectVinyl(t);
		}
		else
		{
			t = Mathf.Min(t, m_vinylsList.count - 1);
			if (t / ROWS != start / ROWS)
				SelectVinyl(t);
		}
	}

	[GameHotkey(ActionType.NavLeft, true)]
	void NavLeft()
	{
		// Moving left from the first column gives a negative index, which SelectVinyl ignores.
		SelectVinyl(m_vinylsList.GetSelectedIndex() - ROWS);
	}

	[GameHotkey(ActionType.NavUp, true)]
	void NavUp()
	{
		// Stops at the top of a column instead of wrapping into the previous column.
		if ((m_vinylsList.GetSelectedIndex() % ROWS) > 0)
			SelectVinyl(m_vinylsList.GetSelectedIndex() - 1);
	}

	[GameHotkey(ActionType.NavDown, true)]
	void NavDown()
	{
		// Stops at the bottom row; in a short last column, SelectVinyl ignores the step past the
		// end.
		if ((m_vinylsList.GetSelectedIndex() % ROWS) != (ROWS - 1))
			SelectVinyl(m_vinylsList.GetSelectedIndex() + 1);
	}
}
