// Stand-in for Unity engine: Random (xorshift128 like Unity, deterministic default seed).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static uint s_x, s_y, s_z, s_w;

        static Random()
        {
            InitState(0);
        }

        public static void InitState(int seed)
        {
            s_x = (uint)seed;
            s_y = s_x * 1812433253u + 1u;
            s_z = s_y * 1812433253u + 1u;
            s_w = s_z * 1812433253u + 1u;
        }

        private static uint Next()
        {
            uint t = s_x ^ (s_x << 11);
            s_x = s_y;
            s_y = s_z;
            s_z = s_w;
            s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
            return s_w;
        }

        // In [0, 1] inclusive, like Unity.
        public static float value { get { return (Next() & 0x7FFFFF) / 8388607f; } }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive) return minInclusive + (int)(Next() % (uint)(maxExclusive - minInclusive));
            return minInclusive - (int)(Next() % (uint)(minInclusive - maxExclusive));
        }
    }
}
