using System;
using System.Collections.Generic;
using UnityEngine;

namespace TrackLayout.Data
{
    // A track layout file (Resources/Tracks/<scene>.json). Every place is given as a distance along the centre line
    // of the Default configuration (the line runs in race direction); the Reversed configuration mirrors them.
    [Serializable]
    public class TrackLayoutData
    {
        public string name = "";
        public bool loop = true;
        public float width = 14f;
        public List<Vector3> centerLine = new List<Vector3>();
        public float startDistance;
        // the player's car waits this far behind the start line (rolling start)
        public float spawnDistance = 30f;
        public int laps = 1;
        // race time limits, seconds
        public float driftTime = 180f;
        public float timeAttackTime = 150f;
        public float halloweenTime = 60f;
        public float initialMinSpeed = 40f;
        public CheckpointData[] checkpoints = new CheckpointData[0];
        public SectorData[] sectors = new SectorData[0];
        public ClipZoneData[] clipZones = new ClipZoneData[0];
        public ClipPointData[] clipPoints = new ClipPointData[0];
        public PumpkinData[] pumpkins = new PumpkinData[0];
        public BlipData[] blips = new BlipData[0];
    }

    // A checkpoint gate; `zone` is its minimap stage.
    [Serializable]
    public class CheckpointData
    {
        public float distance;
        public float width;
        public int zone;
        public float penaltyTime = 5f;
        public bool isBlank;
        public float weight;
        public float sideChangeFactor = 1f;
        public float minSpeed = 40f;
    }

    // An XDS judging gate; the last one ends the run.
    [Serializable]
    public class SectorData
    {
        public float distance;
        public float width;
        public bool isBlank;
        public float weight;
        public float sideChangeFactor = 1f;
        public float minSpeed = 40f;
    }

    // A clipping point post at a road edge: side -1 left, +1 right; inset metres in from the edge.
    [Serializable]
    public class ClipPointData
    {
        public float distance;
        public int side = 1;
        public float inset = 0.5f;
    }

    // A Halloween pumpkin: offset metres right of the centre line (negative = left).
    [Serializable]
    public class PumpkinData
    {
        public float distance;
        public float offset;
    }
}
