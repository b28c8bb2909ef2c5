using UnityEngine;

// Single instance of a settings asset: Resources/<TypeName> when present, else a default instance.
public abstract class ScriptableSingleton<T> : ScriptableObject where T : ScriptableObject
{
    private static T m_instance;

    public static T instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = Resources.Load<T>(typeof(T).Name);
                if (m_instance == null)
                    m_instance = CreateInstance<T>();
            }
            return m_instance;
        }
    }
}
