// Stand-in for UnityEngine (Random): a seedable xorshift128 generator; reset to its default seed by Host.Reset.
using System;

namespace UnityEngine
{
    public static class Random
    {
        const int DefaultSeed = 0;
        static uint s0, s1, s2, s3;

        static Random()
        {
            InitState(DefaultSeed);
            Stubs.Host.OnReset += () => InitState(DefaultSeed);
        }

        // Same seed, same sequence.
        public static void InitState(int seed)
        {
            uint v = (uint)seed;
            s0 = v = Mix(v); s1 = v = Mix(v); s2 = v = Mix(v); s3 = Mix(v);
            if ((s0 | s1 | s2 | s3) == 0) s0 = 1;
        }

        static uint Mix(uint v)
        {
            v += 0x9E3779B9u;
            v = (v ^ (v >> 16)) * 0x85EBCA6Bu;
            v = (v ^ (v >> 13)) * 0xC2B2AE35u;
            return v ^ (v >> 16);
        }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            return s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
        }

        // 0..1, both ends included.
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // max is excluded; min is returned when min == max.
        public static int Range(int minInclusive, int maxExclusive)
        {
            long span = (long)maxExclusive - minInclusive;
            if (span == 0) return minInclusive;
            long step = (long)(Next() % (ulong)Math.Abs(span));
            return (int)(span > 0 ? minInclusive + step : minInclusive - step);
        }

        // Uniform over the disc of radius 1.
        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI, radius = MathF.Sqrt(value);
                return new Vector2(MathF.Cos(angle) * radius, MathF.Sin(angle) * radius);
            }
        }
    }
}
