// Stand-in for the engine's API: UnityEngine.Pool.ObjectPool<T>.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public class ObjectPool<T> where T : class
    {
        private readonly Stack<T> _inactive = new Stack<T>();
        private readonly Func<T> _create;
        private readonly Action<T> _onGet, _onRelease, _onDestroy;
        private readonly bool _collectionCheck;
        private readonly int _maxSize;

        /// <summary>
        /// defaultCapacity is ignored and maxSize is not checked, while Unity's pool throws
        /// ArgumentException for a maxSize of 0 or less.
        /// </summary>
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            _create = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            _onGet = actionOnGet;
            _onRelease = actionOnRelease;
            _onDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck;
            _maxSize = maxSize;
        }

        public T Get()
        {
            T item = _inactive.Count == 0 ? _create() : _inactive.Pop();
            _onGet?.Invoke(item);
            return item;
        }

        public void Release(T item)
        {
            if (_collectionCheck && _inactive.Contains(item))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            _onRelease?.Invoke(item);
            if (_inactive.Count < _maxSize) _inactive.Push(item);
            else _onDestroy?.Invoke(item);
        }

        public void Clear()
        {
            while (_inactive.Count > 0) _onDestroy?.Invoke(_inactive.Pop());
        }
    }
}
