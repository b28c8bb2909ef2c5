// The start/finish line of a track: crossing it forwards starts a car's race and, after all checkpoints, ends a lap.
public class StartLine : TrackGate
{
}
