using System;
using System.Collections.Generic;

namespace Binding.Elements
{
    // A list row that switches to the previous / next of its values (the arrows of the row, or Left / Right on it).
    public abstract class SwitcherListElementData : BaseListElementData
    {
        public abstract void Next();

        public abstract void Prev();
    }

    // A switcher row over values of T; text shows the current one through the formatter.
    public class SwitcherListElementData<T> : SwitcherListElementData
    {
        private readonly List<T> m_values = new List<T>();
        private readonly Func<T, string> m_formatter;
        private int m_index = -1;

        public readonly StringProperty text = new StringProperty();

        public event Action onChanged;

        public SwitcherListElementData() : this(null)
        {
        }

        public SwitcherListElementData(Func<T, string> formatter)
        {
            m_formatter = formatter;
        }

        public bool isEmpty
        {
            get { return m_values.Count == 0; }
        }

        public T item
        {
            get { return m_index >= 0 && m_index < m_values.Count ? m_values[m_index] : default(T); }
        }

        public int index
        {
            get { return m_index; }
            set
            {
                if (m_values.Count == 0)
                    return;

                int next = Math.Max(0, Math.Min(value, m_values.Count - 1));
                if (next == m_index)
                    return;

                m_index = next;
                Changed();
            }
        }

        // Replaces the values and selects the first one.
        public void Init(IEnumerable<T> values)
        {
            m_values.Clear();
            if (values != null)
                m_values.AddRange(values);
            m_index = -1;
            Validate();
        }

        public void Add(T value)
        {
            m_values.Add(value);
        }

        public void Clear()
        {
            m_values.Clear();
            m_index = -1;
            text.value = string.Empty;
        }

        // After Add: makes the current index valid (the first value when none), raising onChanged if it moved.
        public void Validate()
        {
            if (m_values.Count == 0)
            {
                m_index = -1;
                text.value = string.Empty;
                return;
            }

            if (m_index < 0 || m_index >= m_values.Count)
            {
                m_index = Math.Max(0, Math.Min(m_index, m_values.Count - 1));
                Changed();
            }
        }

        public override void Next()
        {
            index = m_index + 1;
        }

        public override void Prev()
        {
            index = m_index - 1;
        }

        private void Changed()
        {
            T current = item;
            text.value = m_formatter != null ? m_formatter(current) : (current == null ? string.Empty : current.ToString());
            onChanged?.Invoke();
        }
    }
}
