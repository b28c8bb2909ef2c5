using System.Collections.Generic;
using UnityEngine;

// A named set of gates of a track (a start line and its checkpoints), e.g. a network sub-race start.
public class CheckpointsData : MonoBehaviour
{
    public StartLine startLine;
    public List<Checkpoint> checkpoints = new List<Checkpoint>();

    public StartLine GetStartLine()
    {
        if (startLine == null)
            startLine = GetComponentInChildren<StartLine>();
        return startLine;
    }
}
