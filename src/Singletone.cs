using System.Reflection;

// The single instance of a class from outside code (same as Singleton, other spelling used there): the class's own
// static `instance` when it keeps one (the physics Simulator does, and raises its events on it), else Singleton's.
public static class Singletone<T> where T : class
{
    private static readonly PropertyInfo m_own = typeof(T).GetProperty("instance", BindingFlags.Public | BindingFlags.Static);

    public static T instance
    {
        get
        {
            if (m_own != null && m_own.PropertyType == typeof(T))
                return (T)m_own.GetValue(null);
            return Singleton<T>.instance;
        }
    }
}
