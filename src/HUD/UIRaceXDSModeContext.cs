using Binding;
using SyncMultiplayer;
using UnityEngine;
using Cinemachine;

namespace HUD
{
	public class UIRaceXDSModeContext : UIRaceModeContext
    {

    }
}
