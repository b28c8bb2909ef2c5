using System;
using System.Collections.Generic;
using System.Linq;

namespace Binding
{
    // A bound list of element data. It forwards the elements' clicks and selection changes, keeps a single selection
    // unless multiSelection, and calls OnDestroy on the elements it drops. A view makes one BaseListElement per element.
    public class ListProperty
    {
        private readonly List<BaseListElementData> m_items = new List<BaseListElementData>();
        private bool m_enforcingSelection;

        public bool multiSelection;

        // Index the view scrolls to (ScrollTo); -1 none.
        public int scrollIndex { get; private set; } = -1;

        public event Action<BaseListElementData> OnClick;
        public event Action<BaseListElementData> OnSelectionChanged;
        // Raised when elements are added, removed or reordered.
        public event Action OnValueChanged;

        public int count
        {
            get { return m_items.Count; }
        }

        public BaseListElementData this[int index]
        {
            get { return GetByIndex(index); }
        }

        // The elements; assigning a collection replaces them (elements not in the new collection are destroyed).
        public IEnumerable<BaseListElementData> value
        {
            get { return m_items.AsReadOnly(); }
            set
            {
                List<BaseListElementData> next = new List<BaseListElementData>();
                if (value != null)
                {
                    foreach (BaseListElementData data in value)
                    {
                        if (data != null && !next.Contains(data))
                            next.Add(data);
                    }
                }

                foreach (BaseListElementData old in m_items.ToArray())
                {
                    if (!next.Contains(old))
                        Drop(old);
                }

                foreach (BaseListElementData data in next)
                {
                    if (!m_items.Contains(data))
                        Subscribe(data);
                }

                m_items.Clear();
                m_items.AddRange(next);
                OnValueChanged?.Invoke();
            }
        }

        public void Add(BaseListElementData data)
        {
            Insert(m_items.Count, data);
        }

        public void Insert(int index, BaseListElementData data)
        {
            if (data == null || m_items.Contains(data))
                return;

            index = Math.Max(0, Math.Min(index, m_items.Count));
            m_items.Insert(index, data);
            Subscribe(data);
            OnValueChanged?.Invoke();
        }

        public void Remove(BaseListElementData data)
        {
            int index = m_items.IndexOf(data);
            if (index >= 0)
                RemoveAt(index);
        }

        public void RemoveAt(int index)
        {
            if (index < 0 || index >= m_items.Count)
                return;

            BaseListElementData data = m_items[index];
            m_items.RemoveAt(index);
            Drop(data);
            OnValueChanged?.Invoke();
        }

        public void Clear()
        {
            if (m_items.Count == 0)
                return;

            BaseListElementData[] old = m_items.ToArray();
            m_items.Clear();
            foreach (BaseListElementData data in old)
                Drop(data);
            scrollIndex = -1;
            OnValueChanged?.Invoke();
        }

        public BaseListElementData GetByIndex(int index)
        {
            return index >= 0 && index < m_items.Count ? m_items[index] : null;
        }

        public T GetByIndex<T>(int index) where T : BaseListElementData
        {
            return GetByIndex(index) as T;
        }

        public int IndexOf(BaseListElementData data)
        {
            return data == null ? -1 : m_items.IndexOf(data);
        }

        public int IndexOf<T>(Predicate<T> match) where T : BaseListElementData
        {
            for (int i = 0; i < m_items.Count; i++)
            {
                T item = m_items[i] as T;
                if (item != null && match(item))
                    return i;
            }
            return -1;
        }

        public void ForEach<T>(Action<T> action) where T : BaseListElementData
        {
            foreach (BaseListElementData data in m_items.ToArray())
            {
                T item = data as T;
                if (item != null)
                    action(item);
            }
        }

        public BaseListElementData GetSelected()
        {
            int index = GetSelectedIndex();
            return index >= 0 ? m_items[index] : null;
        }

        public int GetSelectedIndex()
        {
            for (int i = 0; i < m_items.Count; i++)
            {
                if (m_items[i].selected)
                    return i;
            }
            return -1;
        }

        // Selects the element at index (clamped into the list); scroll also brings it into view.
        public void Selection(int index, bool scroll = true)
        {
            if (m_items.Count == 0)
                return;

            index = Math.Max(0, Math.Min(index, m_items.Count - 1));
            Selection(m_items[index], scroll);
        }

        public void Selection(BaseListElementData data, bool scroll = true)
        {
            int index = IndexOf(data);
            if (index < 0)
                return;

            if (!multiSelection)
                DeselectOthers(data);

            data.selected = true;

            if (scroll)
                ScrollTo(index);
        }

        public void SelectionAll(bool selected)
        {
            m_enforcingSelection = true;
            try
            {
                foreach (BaseListElementData data in m_items.ToArray())
                    data.selected = selected;
            }
            finally
            {
                m_enforcingSelection = false;
            }
        }

        public void ScrollTo(int index)
        {
            if (index >= 0 && index < m_items.Count)
                scrollIndex = index;
        }

        // Orders the elements by their sort value (BaseListElementData.CompareTo).
        public void Sort()
        {
            if (m_items.Count < 2)
                return;

            // OrderBy is stable, so elements with equal sort keep their order
            List<BaseListElementData> sorted = m_items.OrderBy(x => x).ToList();
            m_items.Clear();
            m_items.AddRange(sorted);
            OnValueChanged?.Invoke();
        }

        private void Subscribe(BaseListElementData data)
        {
            data.OnClick += HandleClick;
            data.OnSelectionChanged += HandleSelectionChanged;
        }

        private void Drop(BaseListElementData data)
        {
            data.OnClick -= HandleClick;
            data.OnSelectionChanged -= HandleSelectionChanged;
            data.OnDestroy();
        }

        private void DeselectOthers(BaseListElementData keep)
        {
            m_enforcingSelection = true;
            try
            {
                foreach (BaseListElementData other in m_items.ToArray())
                {
                    if (other != keep && other.selected)
                        other.selected = false;
                }
            }
            finally
            {
                m_enforcingSelection = false;
            }
        }

        private void HandleClick(BaseListElementData data)
        {
            OnClick?.Invoke(data);
        }

        // An element selected by its own view (Click) deselects the others first, so listeners see the old
        // selection go before the new one arrives.
        private void HandleSelectionChanged(BaseListElementData data)
        {
            if (data.selected && !multiSelection && !m_enforcingSelection)
                DeselectOthers(data);

            OnSelectionChanged?.Invoke(data);
        }
    }
}
