/*
 * A race-mode HUD that adds nothing to UIRaceModeContext.
 */
using Binding;
using SyncMultiplayer;
using UnityEngine;

namespace HUD
{
	public class UIRaceXDSModeContext : UIRaceModeContext
    {

    }
}
