// Stand-in for the native XDS judging library (PelvaLix.Points P/Invoke API): the same entry points, computed in C#.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelvaLix.Points
{
    // Handles returned by GetRaceXDS map to managed judges; every RaceXDS_* call forwards to the judge.
    public static class NativeAPI
    {
        public delegate void RaceXDS_LogCallback(string text);

        private static readonly Dictionary<IntPtr, XdsJudge> s_judges = new Dictionary<IntPtr, XdsJudge>();
        private static long s_nextHandle = 1;

        public static IntPtr GetRaceXDS()
        {
            var handle = new IntPtr(s_nextHandle++);
            s_judges[handle] = new XdsJudge();
            return handle;
        }

        public static void RaceXDS_SetLogCallback(IntPtr ptr, RaceXDS_LogCallback callback)
        {
            Judge(ptr).log = callback;
        }

        public static void RaceXDS_Reset(IntPtr ptr)
        {
            Judge(ptr).Reset();
        }

        public static void RaceXDS_SetCarParams(IntPtr ptr, float driftvel, float driftang, float externalPointsFactor, ref Vector3 vcarFrontPoint)
        {
            Judge(ptr).SetCarParams(driftvel, driftang, externalPointsFactor, vcarFrontPoint);
        }

        public static void RaceXDS_SetLeaderParams(IntPtr ptr, float driftang, ref Vector3 vcarFrontPoint)
        {
            Judge(ptr).SetLeaderParams(driftang);
        }

        public static void RaceXDS_Update(IntPtr ptr, float dt)
        {
            Judge(ptr).Update(dt);
        }

        public static void RaceXDS_WriteDriftSector(IntPtr ptr, int nsec, ref Vector3 p1, ref Vector3 p2, bool isBlank, float sideChangeFactor, float maxScores)
        {
            Judge(ptr).WriteDriftSector(nsec, p1, p2, isBlank, maxScores);
        }

        public static void RaceXDS_SetCoordSys(IntPtr ptr, ref Vector3 right, ref Vector3 front, ref Vector3 top)
        {
            Judge(ptr).SetCoordSys(right, front);
        }

        public static void RaceXDS_SetSpawnPoint(IntPtr ptr, ref Vector3 position, ref Vector3 front)
        {
            Judge(ptr).SetSpawnPoint(position, front);
        }

        public static int RaceXDS_GetCurSector(IntPtr ptr)
        {
            return Judge(ptr).output.drift_cur_sector;
        }

        public static void RaceXDS_GetOutput(IntPtr ptr, out sRaceXDS_Output output)
        {
            output = Judge(ptr).output;
        }

        public static void RaceXDS_GetOutputDriftSector(IntPtr ptr, int ns, out sRaceXDS_DriftSector sector)
        {
            sector = Judge(ptr).GetSector(ns);
        }

        private static XdsJudge Judge(IntPtr ptr)
        {
            if (!s_judges.TryGetValue(ptr, out var judge))
            {
                judge = new XdsJudge();
                s_judges[ptr] = judge;
            }
            return judge;
        }
    }
}
