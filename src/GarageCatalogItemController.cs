/*
 * One car-class block in the garage catalog. SetData fills in the class caption, gradient and
 * colour, creates one sub-item per car under the grid, and spreads those sub-items across the
 * context's shared lines list. A new line starts whenever the last line reaches the grid's
 * constraintCount, and the method leaves an empty line open for the next class. When the block is
 * enabled, a coroutine waits for the end of the frame. It then computes each sub-item's vertical
 * offset from the layout's paddings, spacings and cell sizes, once per controller.
 */
using System.Collections;
using System.Collections.Generic;
using Binding;
using Binding.Base;
using UnityEngine;
using UnityEngine.UI;

public class GarageCatalogItemController : BaseBindingBehaviourTarget
{
	[SerializeField]
	private GarageCatalogSubItemController m_prefabSubItem;

	[SerializeField]
	private GridLayoutGroup m_containerSubItems;

	[System.NonSerialized]
	private UICarsCatalogContext m_context;

	private int m_unlockedCarsCount;

	public Property<string> classCar = new StringProperty();

	public Property<Sprite> gradientClass = new SpriteProperty();

	public Property<Color> colorClass = new ColorProperty();

	private bool isCalculated;

	public List<GarageCatalogSubItemController> subItems { get; } = new List<GarageCatalogSubItemController>();

	private void Start()
	{
		m_containerSubItems = GetComponentInChildren<GridLayoutGroup>();
	}

	private void OnEnable()
	{
		if (!isCalculated)
		{
			StartCoroutine(CalcItems());
		}
	}

	private IEnumerator CalcItems()
	{
		yield return new WaitForEndOfFrame();
		GridLayoutGroup grid = GetComponentInChildren<GridLayoutGroup>();
		// Reads m_context, which is set by SetData.
		VerticalLayoutGroup layoutGroup = ((Component)m_context.contentPanel).GetComponent<VerticalLayoutGroup>();
		GetComponentInParent<Canvas>();
		GetComponentInParent<CanvasScaler>();
		foreach (GarageCatalogSubItemController subItem in subItems)
		{
			int num = (int)subItem.car.coinsFactor;
			if (subItem.innerLine == 0)
			{
				subItem.offset = (float)layoutGroup.padding.top + layoutGroup.spacing * (float)(num - 1) + ((float)(grid.padding.top * (num - 1)) + (float)grid.padding.bottom * (float)(num - 1)) + (grid.cellSize.y + grid.spacing.y) * (float)subItem.line + 20f * (float)(subItem.line + 1) + 20f * (float)subItem.line;
			}
			else
			{
				// Later rows of a block count the grid's top padding num times instead of num−1.
				subItem.offset = (float)layoutGroup.padding.top + (float)layoutGroup.spacing * (float)(num - 1) + ((float)(grid.padding.top * num) + (float)grid.padding.bottom * (float)(num - 1)) + (grid.cellSize.y + grid.spacing.y) * (float)subItem.line + 20f * (float)(subItem.line + 1) + 20f * (float)subItem.line;
			}
		}
		isCalculated = true;
	}

	public void SetData(UICarsCatalogContext context, int classCars, List<DB.Meta.PlayerCar> cars, ref int lastSelectionIndex)
	{
		m_context = context;
		classCar.value = context.FormatClassCar(classCars);
		gradientClass.value = context.GetClassGradient(classCars);
		colorClass.value = context.GetClassColor(classCars);
		_ = m_containerSubItems.constraintCount;
		int num = 0;
		foreach (DB.Meta.PlayerCar car in cars)
		{
			GarageCatalogSubItemController garageCatalogSubItemController = Instantiate(car);
			subItems.Add(garageCatalogSubItemController);
			lastSelectionIndex++;
			// Each car joins the last context line, and line, innerLine and column record where it
			// sits. With constraintCount 3, the third car fills the line, so the fourth car opens
			// a new line at column 0 with innerLine 1.
			m_context.lines[m_context.lines.Count - 1].Add(garageCatalogSubItemController);
			garageCatalogSubItemController.line = m_context.lines.Count - 1;
			garageCatalogSubItemController.innerLine = num;
			garageCatalogSubItemController.column = m_context.lines[m_context.lines.Count - 1].Count - 1;
			if (m_context.lines[m_context.lines.Count - 1].Count >= m_containerSubItems.constraintCount)
			{
				m_context.lines.Add(new List<GarageCatalogSubItemController>());
				num++;
			}
		}
		// If the final car filled a line exactly, the empty line just opened is dropped before a
		// fresh one is appended, so the class ends with one empty line rather than two.
		if (m_context.lines.Count > 0 && m_context.lines[m_context.lines.Count - 1].Count == 0)
		{
			m_context.lines.RemoveAt(m_context.lines.Count - 1);
		}
		m_context.lines.Add(new List<GarageCatalogSubItemController>());
	}

	private GarageCatalogSubItemController Instantiate(DB.Meta.PlayerCar car)
	{
		GarageCatalogSubItemController garageCatalogSubItemController = Object.Instantiate(m_prefabSubItem, ((m_containerSubItems != null) ? m_containerSubItems.transform : base.transform));
		garageCatalogSubItemController.SetData(m_context, car);
		return garageCatalogSubItemController;
	}

	public int GetCountInLine()
	{
		return m_containerSubItems.constraintCount;
	}

	private GarageCatalogSubItemController InstantiateItem()
	{
		if (m_prefabSubItem == null)
		{
			GameLog.Print(AlertLevel.Error, "UI", "Not found prefab list for " + base.gameObject.name);
			return null;
		}
		return Singleton<PoolManager>.instance.PopOrCreate(m_prefabSubItem, (m_containerSubItems == null) ? base.transform : m_containerSubItems.transform);
	}

	public int GetUnlockedCars()
	{
		// Counts the non-null sub-items for which the preferences' GetCarLockState returns false.
		m_unlockedCarsCount = 0;
		foreach (GarageCatalogSubItemController subItem in subItems)
		{
			if (subItem != null && !m_context.prefs.locks.GetCarLockState(subItem.id))
			{
				m_unlockedCarsCount++;
			}
		}
		return m_unlockedCarsCount;
	}

	public int GetCarsCount()
	{
		return subItems.Count;
	}

	public void OnClick()
	{
	}
}
