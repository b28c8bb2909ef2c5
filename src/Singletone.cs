using System;

// Lazy single instance of a class from outside code (same as Singleton, other spelling used there).
public static class Singletone<T> where T : class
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
