using System.Collections.Generic;
using UnityEngine;

// Reuses instantiated copies of prefabs: Push hides an object and keeps it; PopOrCreate gives a kept copy of the
// same prefab back (moved under the parent and shown) or instantiates a new one.
public class PoolManager
{
    private readonly Dictionary<Object, Stack<Component>> m_pools = new Dictionary<Object, Stack<Component>>();
    private readonly Dictionary<Component, Object> m_prefabOf = new Dictionary<Component, Object>();

    public T PopOrCreate<T>(T prefab, Transform parent) where T : Component
    {
        Stack<Component> pool;
        if (m_pools.TryGetValue(prefab, out pool))
        {
            while (pool.Count > 0)
            {
                T pooled = pool.Pop() as T;
                if (pooled == null)
                    continue;
                pooled.transform.SetParent(parent, false);
                pooled.gameObject.SetActive(true);
                return pooled;
            }
        }

        T created = Object.Instantiate(prefab, parent);
        m_prefabOf[created] = prefab;
        return created;
    }

    public void Push(Component item)
    {
        if (item == null)
            return;

        Object prefab;
        if (!m_prefabOf.TryGetValue(item, out prefab))
        {
            Object.Destroy(item.gameObject);
            return;
        }

        Stack<Component> pool;
        if (!m_pools.TryGetValue(prefab, out pool))
        {
            pool = new Stack<Component>();
            m_pools[prefab] = pool;
        }
        item.gameObject.SetActive(false);
        pool.Push(item);
    }
}
