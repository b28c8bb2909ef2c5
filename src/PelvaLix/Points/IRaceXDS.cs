using UnityEngine;

namespace PelvaLix.Points
{
    // The judging core of an XDS run (RaceXDS wraps the native module): sector gates in, per-step car state in,
    // current sector and per-sector results out.
    public interface IRaceXDS
    {
        void Reset();
        void SetCoordSys(Vector3 right, Vector3 front, Vector3 top);
        void SetSpawnPoint(Vector3 position, Vector3 front);
        void WriteDriftSector(int nsec, Vector3 p1, Vector3 p2, bool isBlank, float sideChangeFactor, float max_scores);
        void SetCarParams(float driftvel, float driftang, float externalPointsFactor, Vector3 vcarFrontPoint);
        void SetLeaderParams(float driftang, Vector3 vcarFrontPoint);
        void Update(float dt);
        int GetCurSector();
        void GetOutput(out sRaceXDS_Output sOut);
        void GetOutputDriftSector(int ns, out sRaceXDS_DriftSector sOut);
    }
}
