using UnityEngine;

// The PS4 activity-feed task list asset held by PS4DataContainer; the PC game reads nothing from it.
public class ActivityFeedTasksData : ScriptableObject
{
}
