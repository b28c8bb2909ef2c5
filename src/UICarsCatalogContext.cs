/*
 * Builds a scrollable catalog of cars grouped by class and handles selection, eased scrolling and
 * directional hotkey navigation. On the first FillCatalogList, the cars from filterCarsHandler or
 * defaultFilter are filtered to enabled ones. They are grouped by coinsFactor in ascending order,
 * each group is sorted by its sort field, and one item controller is created per group. Later
 * calls only refresh the existing sub-items. The lines grid of rows is what the navigation methods
 * walk. SetSelection clears every sub-item's flag, marks the new one, and sets m_targetScroll,
 * which Update eases the list toward each frame.
 */
using System;
using System.Linq;
using Binding;
using Binding.Base;
using DB;
using DB.Meta;
using DG.Tweening;
using GameInput;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UICarsCatalogContext : BaseBindingBehaviourTarget
{
    public readonly Property<string> class1 = new StringProperty();
    public readonly Property<string> class2 = new StringProperty();
    public readonly Property<string> class3 = new StringProperty();
    public readonly Property<string> class4 = new StringProperty();
    public readonly Property<string> class5 = new StringProperty();

    public readonly Property<string> countCars = new StringProperty();
    public readonly Property<int> tabIndex = new IntProperty(0);
    public Sprite[] classGradients;
    public Color[] classColors;

    public delegate PlayerCar[] FilterCars();

    public List<List<GarageCatalogSubItemController>> lines { get; } = new List<List<GarageCatalogSubItemController>>();

    /// <summary>
    /// Resolves BaseModel on each call and returns every PlayerCar record, before any enabled
    /// check.
    /// </summary>
    public static FilterCars defaultFilter { get; } = () => DI.DependencyInjector.Resolve<DB.BaseModel>().QueryAll<PlayerCar>().ToArray();

    /// <summary>
    /// Read only on the first fill; when it is null, defaultFilter is used.
    /// </summary>
    public FilterCars filterCarsHandler;

    /// <summary>
    /// Invoked by SetSelection before any selection flags change.
    /// </summary>
    public System.Action<GarageCatalogSubItemController> onAssignmentAction;
    public System.Action<GarageCatalogSubItemController> onSelectionCarAction;

    public ScrollRect listCatalog;
    public RectTransform contentPanel;
    public GarageCatalogItemController prefabItem;

    /// <summary>
    /// One controller per class group, in ascending coinsFactor order. It stays null until the
    /// first fill, which is what decides between building and refreshing.
    /// </summary>
    GarageCatalogItemController[] m_items;
    private GarageCatalogSubItemController m_selectedSubItem;
    /// <summary>
    /// Reset to 0 before building and passed by reference to every item, so the items share one
    /// running count.
    /// </summary>
    private int m_counterSelection;
    /// <summary>
    /// Total car count from UpdateControlsProgress; the navigation hotkeys do nothing while it is
    /// 0.
    /// </summary>
    private int m_countCars;

    private bool m_targetingScroll;
    [SerializeField]
    private float m_speedTargetingScroll = 5;
    /// <summary>
    /// Normalized vertical scroll target, where 1 is the top of the list.
    /// </summary>
    private float m_targetScroll = 1f;

    [DI.Dependency]
    private GamePrefs m_prefs;
    [DI.Dependency]
    private BaseModel m_baseModel;
    public GamePrefs prefs
    {
        get { return m_prefs; }
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        FillCatalogList();
    }

    /// <summary>
    /// Lerp by deltaTime times speed closes a share of the remaining gap each frame. At speed 5 and
    /// 60 fps that is about 8%. Easing stops once the gap is under 0.0001.
    /// </summary>
    private void Update()
    {
        if (m_targetingScroll)
        {
            listCatalog.verticalNormalizedPosition = Mathf.Lerp(listCatalog.verticalNormalizedPosition, m_targetScroll, Time.deltaTime * m_speedTargetingScroll);
            if (Mathf.Abs(listCatalog.verticalNormalizedPosition - m_targetScroll) < 0.0001f)
                m_targetingScroll = false;
        }
    }

    /// <summary>
    /// Returns without building anything when no ScrollRect is assigned.
    /// </summary>
    public void FillCatalogList()
    {
        if (listCatalog == null)
            return;

        if (m_prefs == null)
            m_prefs = DI.DependencyInjector.Resolve<GamePrefs>();

        if (m_items == null)
        {


            if (m_baseModel == null)
                m_baseModel = DI.DependencyInjector.Resolve<DB.BaseModel>();

            PlayerCar[] cars = (filterCarsHandler ?? defaultFilter)();

            // SortedDictionary keeps the keys ascending, so the groups are created lowest class
            // first, and equal coinsFactor values share one list.
            SortedDictionary<float, List<PlayerCar>> dict = new SortedDictionary<float, List<PlayerCar>>();


            foreach (var item in cars)
            {
                // Cars that are disabled or force-disabled are left out of the catalog and of
                // every count.
                if (!item.enabled || item.forcedDisable)
                    continue;

                if (!dict.ContainsKey(item.coinsFactor))
                {
                    dict.Add(item.coinsFactor, new List<PlayerCar>());
                }

                dict[item.coinsFactor].Add(item);
            }


            m_items = new GarageCatalogItemController[dict.Count];

            int i = 0;
            m_counterSelection = 0;
            // Starts the grid with one empty row before the items are created.
            lines.Add(new List<GarageCatalogSubItemController>());

            foreach (KeyValuePair<float, List<PlayerCar>> item in dict)
            {
                // List.Sort is not stable, so cars with equal sort values may come out in any
                // order.
                item.Value.Sort((first, second) =>
                {
                    return first.sort.CompareTo(second.sort);
                });

                // Calls the private overload below, which also hands over the shared selection
                // counter.
                m_items[i] = Instantiate(this, item.Value, item.Key);
                i++;
            }

            // Drops a trailing row that ended up empty, so navigation never lands on an empty row.
            if (lines.Count > 0 && lines[lines.Count - 1].Count == 0)
                lines.RemoveAt(lines.Count - 1);
        }
        else
        {
            UpdateList();
        }

        // The class labels are always 1 to 5, whichever classes are actually present.
        class1.value = FormatClassCar(1);
        class2.value = FormatClassCar(2);
        class3.value = FormatClassCar(3);
        class4.value = FormatClassCar(4);
        class5.value = FormatClassCar(5);

        UpdateControlsProgress();
    }

    void UpdateList()
    {
        if (m_items == null)
            return;

        foreach (GarageCatalogItemController item in m_items)
        {
            foreach (GarageCatalogSubItemController subItem in item.subItems)
            {
                subItem.UpdateSubItem();
            }
        }
    }

    public void ClearList()
    {
        ClearCatalog();
    }



    void SetDefaultSelection()
    {

    }

    /// <summary>
    /// Destroys every child of contentPanel; m_items and lines are left unchanged.
    /// </summary>
    private void ClearCatalog()
    {
        for (int i = contentPanel.childCount - 1; i >= 0; i--)
        {
           Destroy((contentPanel.GetChild(i).gameObject));
        }
    }


    /// <summary>
    /// Parents the new item under contentPanel when it is set, otherwise under this object.
    /// </summary>
    private GarageCatalogItemController Instantiate(UICarsCatalogContext context, List<PlayerCar> cars, float classCars)
    {
        var item = Instantiate<GarageCatalogItemController>(prefabItem, contentPanel != null ? contentPanel.transform : transform).GetComponent<GarageCatalogItemController>();
        item.SetData(context, (int)classCars, cars, ref m_counterSelection);

        return item;
    }
    
    /// <summary>
    /// Every sub-item in every group is unflagged first, so only one stays selected.
    /// </summary>
    public void SetSelection(GarageCatalogSubItemController selection)
    {
        onAssignmentAction.SafeCall(selection);

        foreach (var item in m_items)
        {
            foreach (var subItem in item.subItems)
            {
                subItem.selected.value = false;
            }
        }

        if (selection != null)
        {
            selection.selected.value = true;
            m_selectedSubItem = selection;
            // A first-row selection scrolls straight to the top instead of measuring the item's
            // position.
            if (m_selectedSubItem.line == 0)
            {
                m_targetScroll = 1f;
                m_targetingScroll = true;
            }
            else
                ScrollTo(selection.transform as RectTransform);
        }
    }

    public GarageCatalogSubItemController GetSelectionSubItem()
    {
        return m_selectedSubItem;
    }

    public GarageCatalogItemController GetSelectionItem()
    {
        if (m_selectedSubItem != null)
            return m_selectedSubItem.parenteItem;

        return null;
    }

    /// <summary>
    /// Produces text such as "12/40": unlocked cars over total cars, summed across all class items.
    /// </summary>
    void UpdateControlsProgress()
    {
        int countCarsUnlock = 0;
        m_countCars = 0;
        foreach (var item in m_items)
        {
            countCarsUnlock += item.GetUnlockedCars();
            m_countCars += item.GetCarsCount();
        }

        countCars.value = string.Format("{0}/{1}", countCarsUnlock, m_countCars);

    }

    /// <summary>
    /// Selects the first sub-item whose id matches; nothing happens when no sub-item matches.
    /// </summary>
    public void ScrollToCar(int carId)
    {
        foreach (var item in m_items)
        {
            foreach (var subItem in item.subItems)
            {
                if (subItem.id == carId)
                {
                    SetSelection(subItem);
                    return;
                }
            }
        }
    }



    /// <summary>
    /// The scroll runs in the callback handed to the click effect, not immediately.
    /// </summary>
    public void OnClickClass(int indexItem)
    {
        InputManager.instance.PlayClickEffect(null, () =>
        {
            ScrollTo(indexItem);
        }, false);
    }

    /// <summary>
    /// An out-of-range index is ignored. tabIndex still changes for an empty group, though no
    /// selection is made.
    /// </summary>
    public void ScrollTo(int indexItem)
    {
        if (indexItem >= 0 && indexItem < m_items.Length)
        {
            tabIndex.value = indexItem;
            if (m_items[indexItem].subItems.Count > 0)
            {
                SetSelection(m_items[indexItem].subItems[0]);
            }

        }
    }

    /// <summary>
    /// Scrolls only when the target sits more than 40% of the list's height above or below the
    /// list's origin. Example: with a height of 1000, a y of 450 scrolls and a y of 300 does not.
    /// For a sub-item, offset 500 in content 2000 high gives a target of 0.75.
    /// </summary>
    public void ScrollTo(RectTransform target)
    {
        if (contentPanel == null)
            return;

        float pos = listCatalog.transform.InverseTransformPoint(target.position).y;
        float dir = (listCatalog.transform as RectTransform).rect.height;
        
        if (pos > dir * 0.4f)
        {
            // Run this line, otherwise nothing is updated and the item isn't centered at all
            Canvas.ForceUpdateCanvases();

            // Target : Top of content - (TargetYInverse),
            m_targetingScroll = true;
            GarageCatalogSubItemController subItem = target.GetComponent<GarageCatalogSubItemController>();
            if (subItem)
                m_targetScroll = 1f - subItem.offset / contentPanel.rect.height;
            else
                m_targetScroll = 1f - (CalcTarget(listCatalog, contentPanel, target).y - target.rect.height) / contentPanel.sizeDelta.y;
        }
        else if (pos < -dir * 0.4f)
        {
            // Run this line, otherwise nothing is updated and the item isn't centered at all
            Canvas.ForceUpdateCanvases();

            // Target : Bottom of content - (TargetYInverse),
            m_targetingScroll = true;
            GarageCatalogSubItemController subItem = target.GetComponent<GarageCatalogSubItemController>();
            if (subItem)
                m_targetScroll = 1f - subItem.offset / contentPanel.rect.height;
            else
                m_targetScroll = 1f - (CalcTarget(listCatalog, contentPanel, target).y + target.rect.height) / contentPanel.sizeDelta.y;
        }
    }

    /// <summary>
    /// Jumps at once instead of easing: it sends a scroll event, sets the scrollbar, and zeroes the
    /// velocity so no inertia moves it afterwards.
    /// </summary>
    public void ScrollTo(RectTransform target, Vector2 offset)
    {
        if (contentPanel == null)
            return;

        // Run this line, otherwise nothing is updated and the item isn't centered at all
        Canvas.ForceUpdateCanvases();

        // Target : Bottom of content - (TargetYInverse),
        Vector2 scrollPos2 = new Vector2(0, (CalcTarget(listCatalog, contentPanel, target).y + target.rect.height) / contentPanel.GetScreenRect().height);

        listCatalog.OnScroll(new PointerEventData(EventSystem.current){position = scrollPos2});
        listCatalog.verticalScrollbar.value = scrollPos2.y;
        listCatalog.velocity = Vector2.zero;
    }

    /// <summary>
    /// Gives the container-to-target distance in scroll rect space along the scrolling axis and
    /// takes the other axis from anchoredPosition. A list that scrolls both ways or neither way
    /// gets both axes as distances.
    /// </summary>
    Vector2 CalcTarget(ScrollRect scrollRect, RectTransform container, RectTransform target)
    {
        if (scrollRect.horizontal && !scrollRect.vertical) // Horizontal Scroll
        {
            // Target.x = Container.x - TargetX,
            return new Vector2(
                scrollRect.transform.InverseTransformPoint(container.position).x -
                scrollRect.transform.InverseTransformPoint(target.position).x,
                container.anchoredPosition.y);
        }
        else if (!scrollRect.horizontal && scrollRect.vertical) // Vertical Scroll
        {


            // Target.y = Container.y - TargetY.

            return new Vector2(container.anchoredPosition.x,
                scrollRect.transform.InverseTransformPoint(container.position).y -
                scrollRect.transform.InverseTransformPoint(target.position).y);
        }
        else
        {
            return scrollRect.transform.InverseTransformPoint(container.position) - scrollRect.transform.InverseTransformPoint(target.position);
        }
    }

    /// <summary>
    /// Compares y only: true when rect2's vertical span lies within rect1's.
    /// </summary>
    public static bool Contains(Rect rect1, Rect rect2)
    {
        return rect1.position.y <= rect2.position.y && // top
               rect1.position.y + rect1.size.y >= rect2.position.y + rect2.size.y;    // bottom
    }

    /// <summary>
    /// Wraps across five tabs, 0 to 4, then selects the first car of that class.
    /// </summary>
    void NextClassScroll()
    {
        tabIndex.value++;
        if (tabIndex.value > 4)
            tabIndex.value = 0;
        ScrollTo(tabIndex.value);
    }

    void PrevClassScroll()
    {
        tabIndex.value--;
        if (tabIndex.value < 0)
            tabIndex.value = 4;
        ScrollTo(tabIndex.value);
    }


    /// <summary>
    /// With no selection, picks the first car. Moving up into a shorter row clamps to that row's
    /// last column, and from the top row it goes to the first car.
    /// </summary>
    [GameHotkey(ActionType.NavUp)]
    void NavigationUp()
    {
        if (m_countCars == 0)
            return;

        GarageCatalogSubItemController selectionSubItem = GetSelectionSubItem();

        if (selectionSubItem == null || lines.Count == 0)
        {
            if (selectionSubItem == null && lines.Count > 0 && lines[0].Count > 0)
            {
                SetSelection(lines[0][0]);
            }
            return;
        }

        int column = selectionSubItem.column;
        int line = selectionSubItem.line;
        line--;

        if (line < 0)
        {
            column = 0;
            line = 0;
        }
        else
        {
            if (lines[line].Count <= column)
            {
                column = lines[line].Count - 1;
                if (column < 0)
                    return;
            }
        }

        if (line < 0 || column < 0 || line >= lines.Count || column >= lines[line].Count)
            return;

        SetSelection(lines[line][column]);
    }

    /// <summary>
    /// On the bottom row the selection stays where it is; a shorter row below clamps the column to
    /// that row's last car.
    /// </summary>
    [GameHotkey(ActionType.NavDown)]
    void NavigationDown()
    {
        if (m_countCars == 0)
            return;

        GarageCatalogSubItemController selectionSubItem = GetSelectionSubItem();

        if (selectionSubItem == null || lines.Count == 0)
        {
            if (selectionSubItem == null && lines.Count > 0 && lines[0].Count > 0)
            {
                SetSelection(lines[0][0]);
            }
            return;
        }

        int column = selectionSubItem.column;
        int line = selectionSubItem.line;
        line++;

        if (line >= lines.Count)
        {
            return;
        }
        else
        if (lines[line].Count <= column)
        {
            column = lines[line].Count - 1;
            if (column < 0)
                return;
        }


        if (line < 0 || column < 0 || line >= lines.Count || column >= lines[line].Count)
            return;

        SetSelection(lines[line][column]);
    }

    /// <summary>
    /// Past column 3 or the row's end, the selection wraps to the start of the next row. Example:
    /// [0][3] goes to [1][0]. At the end of the last row nothing changes.
    /// </summary>
    [GameHotkey(ActionType.NavRight)]
    void NavigationRight()
    {
        if (m_countCars == 0 || lines == null)
            return;

        GarageCatalogSubItemController selectionSubItem = GetSelectionSubItem();

        if (selectionSubItem == null || lines.Count == 0)
        {
            if (selectionSubItem == null && lines.Count > 0 && lines[0].Count > 0)
            {
                SetSelection(lines[0][0]);
            }
            return;
        }

        int column = selectionSubItem.column;
        int line = selectionSubItem.line;
        column++;

        if (column > 3 || column >= lines[line].Count)
        {
            column = 0;
            line++;
        }


        if (line < 0 || column < 0 || line >= lines.Count || column >= lines[line].Count)
            return;

        if (lines[line][column] != null)
        {
            SetSelection(lines[line][column]);
        }
    }
    /// <summary>
    /// From column 0 it moves to column 3 of the previous row, as [2][0] to [1][3]. If that row has
    /// fewer than four cars, the bounds check leaves the selection unchanged.
    /// </summary>
    [GameHotkey(ActionType.NavLeft)]
    void NavigationLeft()
    {
        if (m_countCars == 0)
            return;

        GarageCatalogSubItemController selectionSubItem = GetSelectionSubItem();

        if (selectionSubItem == null || lines.Count == 0)
        {
            if (selectionSubItem == null && lines.Count > 0 && lines[0].Count > 0)
            {
                SetSelection(lines[0][0]);
            }
            return;
        }

        int column = selectionSubItem.column;
        int line = selectionSubItem.line;
        column--;

        if (column < 0)
        {
            if (line == 0)
                return;
            column = 3;
            line--;
        }

        if (line < 0 || column < 0 || line >= lines.Count || column >= lines[line].Count)
            return;

        if (lines[line][column] != null)
        {
            SetSelection(lines[line][column]);
        }
    }

    /// <summary>
    /// F0 rounds, while the gradient and color lookups below truncate, so 2.6 reads "class 3" but
    /// uses class 2's art.
    /// </summary>
    public string FormatClassCar(float classCar)
    {
        return string.Format("class {0:F0}", classCar);
    }

    public string FormatClassCar(PlayerCar car)
    {
        return FormatClassCar(car.coinsFactor);
    }

    /// <summary>
    /// Truncated class minus one is the index; a class below 1 or beyond the array length throws.
    /// </summary>
    public Sprite GetClassGradient(float classCar)
    {
        return classGradients[((int)classCar) - 1];
    }

    public Sprite GetClassGradient(PlayerCar car)
    {
        return GetClassGradient(car.coinsFactor);
    }

    public Color GetClassColor(float classCar)
    {
        return classColors[((int)classCar) - 1];
    }

    public Color GetClassColor(PlayerCar car)
    {
        return GetClassColor(car.coinsFactor);
    }
}
