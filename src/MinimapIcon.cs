using System.Collections.Generic;
using UnityEngine;

// Something shown on the minimap (a car, a checkpoint): every enabled icon is in the static list the HUD draws;
// checkpoints first, so cars are drawn over them.
public class MinimapIcon : MonoBehaviour
{
    public static readonly List<MinimapIcon> list = new List<MinimapIcon>();

    // the list changed since the HUD last laid the icons out
    public static bool dirtyList = true;

    public Color color = Color.white;
    public bool isCheckpoint;
    // the object the icon stands for (a Checkpoint for checkpoint icons)
    public Component host;
    // pixels on the map
    public float size = 12f;
    // index into Minimap.iconTypes
    public int typeIndex;

    private Transform m_cachedTransform;

    public Transform cachedTransform => m_cachedTransform != null ? m_cachedTransform : (m_cachedTransform = transform);

    public static void SortList()
    {
        list.RemoveAll(icon => icon == null);
        list.Sort((a, b) =>
        {
            if (a.isCheckpoint != b.isCheckpoint)
                return a.isCheckpoint ? -1 : 1;
            return a.typeIndex.CompareTo(b.typeIndex);
        });
    }

    private void OnEnable()
    {
        if (!list.Contains(this))
        {
            list.Add(this);
            dirtyList = true;
        }
    }

    private void OnDisable()
    {
        if (list.Remove(this))
            dirtyList = true;
    }
}
