using System;

// Lazy single instance of a plain class: Singleton<X>.instance, or X.instance when X derives Singleton<X>.
public class Singleton<T> where T : class
{
    private static T m_instance;

    public static T instance
    {
        get
        {
            if (m_instance == null)
                m_instance = (T)Activator.CreateInstance(typeof(T), true);
            return m_instance;
        }
    }
}
