namespace SolvaRel.Pool
{
    /// <summary>
    /// Pool of reusable objects, which avoids allocating a new one on each request.
    /// </summary>
    public interface INDObjectPool<T> where T : class
    {
        /// <summary>
        /// The number of inactive instances.
        /// </summary>
        int CountInactive { get; }

        /// <summary>
        /// Try to get an element out of the pool.
        /// </summary>
        T Get();

        /// <summary>
        /// Release an object back to the pool.
        /// </summary>
        void Reclaim(T element);

        /// <summary>
        /// Clear the pool.
        /// </summary>
        void Clear();
    }
}
