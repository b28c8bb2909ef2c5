using System;
using System.Collections.Generic;
using System.Linq;

// Finds the game's concrete types implementing an interface (in the game assembly).
public static class DynamicTypesManager
{
    private static readonly Dictionary<Type, List<Type>> m_cache = new Dictionary<Type, List<Type>>();

    public static List<Type> GetInterfacedTypes<T>()
    {
        List<Type> types;
        if (!m_cache.TryGetValue(typeof(T), out types))
        {
            types = typeof(DynamicTypesManager).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t))
                .ToList();
            m_cache[typeof(T)] = types;
        }
        return types;
    }
}
