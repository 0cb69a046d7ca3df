/*
 * Objects are kept on a stack, so Get hands back the most recently reclaimed object first and
 * calls the factory only when none are kept. Callbacks run at fixed points: on every Get, on every
 * Reclaim before the keep-or-destroy choice, and on destroy for objects over the limit or removed
 * by Clear. Objects handed out by Get are not tracked, so the pool never destroys them.
 */
using System;
using System.Collections.Generic;

namespace SolvaRel.Pool
{
    /// <summary>
    /// Keeps reclaimed objects for reuse. Get takes a kept object or creates one; Reclaim keeps it
    /// again, up to maxSize, and destroys the rest.
    /// </summary>
    public class NDObjectPool<T> : INDObjectPool<T> where T : class
    {
        private readonly Stack<T> _inactive;
        private readonly Func<T> _createFunc;
        private readonly Action<T> _actionOnGet;
        private readonly Action<T> _actionOnRelease;
        private readonly Action<T> _actionOnDestroy;
        /// <summary>
        /// When on, each Reclaim scans the whole stack, so a reclaim costs time in proportion to
        /// the number of kept objects.
        /// </summary>
        private readonly bool _collectionCheck;
        private readonly int _maxSize;

        public NDObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            _createFunc = createFunc;
            // defaultCapacity only presizes the stack; no objects are created up front.
            _inactive = new Stack<T>(defaultCapacity);
            _actionOnGet = actionOnGet;
            _actionOnRelease = actionOnRelease;
            _actionOnDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck;
            _maxSize = maxSize;
        }

        public int CountInactive => _inactive.Count;

        public T Get()
        {
            var element = _inactive.Count == 0 ? _createFunc() : _inactive.Pop();
            _actionOnGet?.Invoke(element);
            return element;
        }

        public void Reclaim(T element)
        {
            // With the check on, reclaiming an object twice is refused.
            if (_collectionCheck && _inactive.Contains(element))
                throw new InvalidOperationException("Trying to reclaim an object that has already been reclaimed to the pool.");
            _actionOnRelease?.Invoke(element);
            // With maxSize 10 and 10 objects kept, an 11th Reclaim runs the release callback and
            // then the destroy callback, so release runs for every reclaimed object, kept or not.
            if (_inactive.Count < _maxSize)
                _inactive.Push(element);
            else
                _actionOnDestroy?.Invoke(element);
        }

        public void Clear()
        {
            // Only kept objects are destroyed; objects still out with callers are left alone.
            foreach (var element in _inactive)
                _actionOnDestroy?.Invoke(element);
            _inactive.Clear();
        }
    }
}
