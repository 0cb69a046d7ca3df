/*
 * Keeps one static pool of List<T> for each element type, holding up to 10000 lists. The callback
 * in the reclaim position clears each list as it comes back.
 */
using System.Collections.Generic;

namespace SolvaRel.Pool
{
    public static class NDListPool<T>
    {
        private static readonly NDObjectPool<List<T>> ListPool = new NDObjectPool<List<T>>(
            () => new List<T>(), null, l => l.Clear(), null, true, 10, 10000);

        public static List<T> Get()
        {
            return ListPool.Get();
        }

        public static void Reclaim(List<T> toRelease)
        {
            ListPool.Reclaim(toRelease);
        }
    }
}
