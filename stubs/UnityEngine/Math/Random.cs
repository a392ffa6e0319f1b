// Stand-in for UnityEngine.Random: random numbers.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random s_Rng = new System.Random();

        // Both ends inclusive.
        public static float Range(float min, float max)
        {
            double t;
            lock (s_Rng) t = s_Rng.Next(0x1000001) / (double)0x1000000;
            return (float)(min + (max - min) * t);
        }

        // max exclusive; min when both are equal.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            lock (s_Rng) return min < max ? s_Rng.Next(min, max) : s_Rng.Next(max + 1, min + 1);
        }
    }
}
