using System;
using System.Collections.Generic;

namespace Binding.Base
{
    // An observable value a view binds to by field name: assigning a different value stores it and raises OnValueChanged.
    public class Property<T> : INamedProperty
    {
        private T m_value;

        public event Action OnValueChanged;

        // The field name of the target holding this property (set when the target is first shown).
        public string instanceName { get; set; }

        public Property()
        {
        }

        public Property(T startValue)
        {
            m_value = startValue;
        }

        public T value
        {
            get { return m_value; }
            set
            {
                if (!IsValueDifferent(value))
                    return;

                m_value = value;
                OnValueChanged?.Invoke();
            }
        }

        public T GetValue()
        {
            return m_value;
        }

        protected virtual bool IsValueDifferent(T newValue)
        {
            return !EqualityComparer<T>.Default.Equals(m_value, newValue);
        }

        public override string ToString()
        {
            return m_value == null ? string.Empty : m_value.ToString();
        }
    }

    internal interface INamedProperty
    {
        string instanceName { get; set; }
    }
}
