// Stand-in for the native XDS judging library (PelvaLix.Points): its output structs. They live here, not in the game,
// because the P/Invoke-shaped NativeAPI returns them and stubs cannot reference game types.
using System.Runtime.InteropServices;

namespace PelvaLix.Points
{
    [StructLayout(LayoutKind.Sequential)]
    public struct sRaceXDS_Output
    {
        public int drift_cur_sector;        // gates crossed by the front point: 0 before the initiation gate, 1-based sector after
        public int num_drift_sectors;       // gates written
        public float drift_cur_scores;      // 0-100 quality of the drift right now
        [MarshalAs(UnmanagedType.U1)]
        public bool drift_cur_sector_blank;
        public int drift_show_info;         // 20 = initiation failed
        public float drift_init_time;       // s from the initiation gate to an established drift, 0 = not yet
        public int drift_state;             // see XdsJudge.State (4 = no drift)
        public float driftang_tar;          // target angle, degrees
        public float correction_factor;     // 0..1, how hard the angle is being corrected
        public float last_init_syncfactor;  // tandem: 0..1 match with the leader at initiation
        public float last_transfer_syncfactor;
        public float drift_transfer_time_last;
        public float drift_init_max_spd;    // km/h
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct sRaceXDS_DriftSector
    {
        public float mid_score;             // 0-100 time-averaged quality in the sector
        public float max_scores;            // weight of the sector (sum 1 over scoring sectors)
        public float total_time;            // s spent in the sector
        public int sideChangeCount;
        [MarshalAs(UnmanagedType.U1)]
        public bool isblank;
    }
}
