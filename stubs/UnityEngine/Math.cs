// Stand-in for the Unity engine (not the engine): Mathf, Random, Vector3 and the Profiler's memory count.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public static float Sqrt(float f) => (float)Math.Sqrt(f);

        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;

        public static int Min(int a, int b) => a < b ? a : b;

        public static int Max(params int[] values)
        {
            var max = values.Length > 0 ? values[0] : 0;
            foreach (var v in values)
                if (v > max)
                    max = v;
            return max;
        }
    }

    public static class Random
    {
        private static readonly System.Random s_Random = new System.Random();

        /// <summary>An int from min (inclusive) to max (exclusive); min when max is not above it.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            lock (s_Random)
                return maxExclusive <= minInclusive ? minInclusive : s_Random.Next(minInclusive, maxExclusive);
        }

        /// <summary>A point inside the sphere of radius 1.</summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                lock (s_Random)
                {
                    while (true)
                    {
                        var v = new Vector3((float)s_Random.NextDouble() * 2f - 1f, (float)s_Random.NextDouble() * 2f - 1f, (float)s_Random.NextDouble() * 2f - 1f);
                        if (Vector3.Dot(v, v) <= 1f)
                            return v;
                    }
                }
            }
        }
    }

    [Serializable]
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
                }
            }
        }

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>
    /// Unity's GetTotalAllocatedMemoryLong reports what the engine's own native allocators hold.
    /// This stub reports the managed heap instead, read without forcing a collection, so its
    /// figures do not match Unity's.
    /// </summary>
    public static class Profiler
    {
        /// <summary>The bytes that the managed heap holds now.</summary>
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
    }
}
