/*
 * A Unity asset that holds activity feed task data and trophy data together.
 */
using UnityEngine;

public class PS4DataContainer : ScriptableObject
{
	public ActivityFeedTasksData activityFeedTasksData;

	public PS4TrophyData trophyData;
}
