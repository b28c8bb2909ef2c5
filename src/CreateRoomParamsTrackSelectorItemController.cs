/*
 * Unity component whose Start and Update callbacks are empty.
 */
using UnityEngine;

public class CreateRoomParamsTrackSelectorItemController : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
