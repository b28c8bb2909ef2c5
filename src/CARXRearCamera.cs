// The engine's chase camera: the game's PelvaLix.RearCamera as placed on the race camera rig (effects switched by the
// "dynamic camera" setting, GlobalModel.ApplyCamEffects).
public class CARXRearCamera : PelvaLix.RearCamera
{
}
