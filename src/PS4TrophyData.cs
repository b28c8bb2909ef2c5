/*
 * A Unity asset listing stat types, each paired with a target value.
 */
using UnityEngine;

public class PS4TrophyData : ScriptableObject
{
    [System.Serializable]
    public class Item {
        public StatsManager.EStats type;
        public float targetValue;
    }

    public Item[] values;
}
