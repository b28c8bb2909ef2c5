using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A list of data items shown as one row per item: each row is a GameObject under the content transform
// (scrollRect.content, else the list itself) holding a TController, told its index, item and selection.
// Rows report clicks back through IListView (select, double click).
public class ListView<TItem, TController> : MonoBehaviour, IListView<TItem>
    where TItem : BaseListItem
    where TController : BaseItemController<TItem>
{
    // Two clicks on the same row within this time (unscaled seconds) make a double click.
    public const float DOUBLE_CLICK_TIME = 0.3f;

    public ScrollRect scrollRect;

    protected int m_selectedIndex = -1;

    private readonly List<TItem> m_items = new List<TItem>();
    private readonly List<TController> m_rows = new List<TController>();
    private bool m_rowsDirty;
    // rows laid out this frame are bound again in the layout pass (LateUpdate), with the items as the frame left them
    private bool m_rebindInLayout;
    private int m_lastClickIndex = -1;
    private float m_lastClickTime;

    public event Action<int> onClick;

    public List<TItem> items
    {
        get { return m_items; }
    }

    public TItem this[int index]
    {
        get { return m_items[index]; }
    }

    // -1 when nothing is selected.
    public virtual int selectedIndex
    {
        get { return m_selectedIndex; }
        set
        {
            m_selectedIndex = value;
            UpdateSelection();
        }
    }

    public int GetCount()
    {
        return m_items.Count;
    }

    public TItem GetItem(int index)
    {
        return index >= 0 && index < m_items.Count ? m_items[index] : null;
    }

    public TItem GetSelectedItem()
    {
        return GetItem(m_selectedIndex);
    }

    public int IndexOf(TItem item)
    {
        return m_items.IndexOf(item);
    }

    public void AddItem(TItem item, bool tween = true)
    {
        m_items.Add(item);
        if (CanBuildRows())
            BindRow(m_items.Count - 1);
        else
            m_rowsDirty = true;
    }

    public void AddRange(IEnumerable<TItem> newItems, bool tween = true)
    {
        if (newItems == null)
            return;

        foreach (TItem item in newItems)
            AddItem(item, tween);
    }

    public void RemoveItem(int index)
    {
        if (index < 0 || index >= m_items.Count)
            return;

        m_items.RemoveAt(index);
        if (index < m_selectedIndex || m_selectedIndex >= m_items.Count)
            m_selectedIndex--;
        RecalcList();
    }

    public void Clear()
    {
        m_items.Clear();
        m_selectedIndex = -1;
        m_lastClickIndex = -1;
        foreach (TController row in m_rows)
        {
            if (row != null)
                Destroy(row.gameObject);
        }
        m_rows.Clear();
        m_rowsDirty = false;
    }

    public void ClearSelection()
    {
        selectedIndex = -1;
    }

    public void Reselect(TItem item)
    {
        selectedIndex = m_items.IndexOf(item);
    }

    // Sorts the items; the selection stays on the same item.
    public void Sort(Comparison<TItem> comparison)
    {
        TItem selected = GetSelectedItem();
        m_items.Sort(comparison);
        m_selectedIndex = selected != null ? m_items.IndexOf(selected) : -1;
        RecalcList();
    }

    public void ScrollTo(TItem item)
    {
        ScrollTo(m_items.IndexOf(item));
    }

    public void ScrollTo(int index)
    {
        if (scrollRect == null || index < 0 || index >= m_items.Count)
            return;

        scrollRect.verticalNormalizedPosition = m_items.Count > 1 ? 1f - (float)index / (m_items.Count - 1) : 1f;
    }

    // Shows the items again on their rows (after item values changed).
    public void UpdateList()
    {
        if (!CanBuildRows())
        {
            m_rowsDirty = true;
            return;
        }

        if (m_rows.Count != m_items.Count)
        {
            RecalcList();
            return;
        }

        for (int i = 0; i < m_items.Count; i++)
            BindRow(i);
    }

    // Rebuilds rows and layout after a batch of adds/removes: one row per item, stacked from the top by item height.
    public void RecalcList()
    {
        if (!CanBuildRows())
        {
            m_rowsDirty = true;
            return;
        }

        m_rowsDirty = false;
        if (m_selectedIndex >= m_items.Count)
            m_selectedIndex = m_items.Count - 1;

        while (m_rows.Count > m_items.Count)
        {
            TController row = m_rows[m_rows.Count - 1];
            m_rows.RemoveAt(m_rows.Count - 1);
            if (row != null)
                Destroy(row.gameObject);
        }

        for (int i = 0; i < m_items.Count; i++)
            BindRow(i);

        Layout();
        m_rebindInLayout = true;
    }

    protected virtual void LateUpdate()
    {
        if (!m_rebindInLayout)
            return;
        m_rebindInLayout = false;
        if (m_rows.Count == m_items.Count)
        {
            for (int i = 0; i < m_items.Count; i++)
                BindRow(i);
        }
    }

    // After the items list was edited directly.
    public void ApplyChangeList()
    {
        RecalcList();
    }

    public virtual bool OnClick(int index)
    {
        float now = Time.unscaledTime;
        bool doubleClick = index == m_lastClickIndex && now - m_lastClickTime <= DOUBLE_CLICK_TIME;
        m_lastClickIndex = doubleClick ? -1 : index;
        m_lastClickTime = now;

        selectedIndex = index;
        onClick?.Invoke(index);
        return doubleClick;
    }

    public virtual void OnDoubleClick(int index)
    {
        if (m_selectedIndex != index)
            selectedIndex = index;
    }

    protected virtual void OnEnable()
    {
        if (m_rowsDirty)
            RecalcList();
    }

    // Rows are made while the list is shown, so their Awake has run before their first SetItem.
    private bool CanBuildRows()
    {
        return gameObject.activeInHierarchy;
    }

    private void BindRow(int index)
    {
        while (m_rows.Count <= index)
            m_rows.Add(null);

        TController row = m_rows[index];
        if (row == null)
        {
            row = CreateRow(index);
            m_rows[index] = row;
        }

        row.index = index;
        row.SetItem(m_items[index]);
        row.SetSelected(index == m_selectedIndex);
    }

    private TController CreateRow(int index)
    {
        GameObject go = new GameObject(typeof(TController).Name + " " + index, typeof(RectTransform));
        go.SetActive(false);
        go.transform.SetParent(GetContent(), false);
        TController row = go.AddComponent<TController>();
        PrefabRecipes.Apply(row);
        row.SetController(this);
        go.SetActive(true);
        return row;
    }

    private Transform GetContent()
    {
        if (scrollRect != null && scrollRect.content != null)
            return scrollRect.content;
        return transform;
    }

    private void UpdateSelection()
    {
        for (int i = 0; i < m_rows.Count; i++)
        {
            if (m_rows[i] != null)
                m_rows[i].SetSelected(i == m_selectedIndex);
        }
    }

    private void Layout()
    {
        float y = 0f;
        float width = 0f;
        for (int i = 0; i < m_rows.Count; i++)
        {
            TController row = m_rows[i];
            if (row == null || row.rectTransform == null)
                continue;

            TItem item = m_items[i];
            float height = item.height > 0f ? item.height : row.rectTransform.sizeDelta.y;
            row.rectTransform.anchoredPosition = new Vector2(0f, -y);
            y += height;
            width = Mathf.Max(width, item.width > 0f ? item.width : row.rectTransform.sizeDelta.x);
        }

        RectTransform content = GetContent() as RectTransform;
        if (content != null)
            content.sizeDelta = new Vector2(Mathf.Max(content.sizeDelta.x, width), y);
    }
}
