using System.Collections.Generic;

namespace Binding
{
    // A text shown for a source value of type T; the text is rebuilt only when the source value changes.
    public class StringCachedProperty<T> : Base.Property<string>
    {
        private T m_cached;
        private bool m_hasCache;

        public StringCachedProperty()
        {
        }

        // Remembers the source value; true when it differs from the last one (the text must be rebuilt).
        public bool UpdateCache(T source)
        {
            if (m_hasCache && EqualityComparer<T>.Default.Equals(m_cached, source))
                return false;

            m_cached = source;
            m_hasCache = true;
            return true;
        }

        // Shows the source value as it prints.
        public void SetCached(T source)
        {
            if (UpdateCache(source))
                value = source == null ? string.Empty : source.ToString();
        }
    }
}
