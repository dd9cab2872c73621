/*
 * Holds arbitrary objects in one string-keyed store, with typed overloads that use the type's full
 * name as key. Replacing or removing an entry disposes the old object if it is IDisposable, while
 * Pop hands the object back without disposing it, so ownership passes to the caller.
 */
using System;
using System.Collections.Generic;

namespace Talmero.App
{
    public class CacheManager : Talmero.Core.SingletonBase<CacheManager>
    {
        protected override void Initialize()
        {
        }

        private readonly Dictionary<string, object> _cachedData = new();

        public void Set<T>(string key, T data) where T : class
        {
            if (_cachedData.TryGetValue(key, out var oldData))
            {
                DisposeIfNeeded(oldData);
            }
            _cachedData[key] = data;
        }

        /// <summary>
        /// Keys by the static type T, so a derived object stored as its base type is found only
        /// through the base type's name.
        /// </summary>
        public void Set<T>(T data) where T : class
        {
            Set(typeof(T).FullName, data);
        }

        /// <summary>
        /// Returns null both for a missing key and for a stored object that is not a T.
        /// </summary>
        public T Get<T>(string key) where T : class
        {
            if (_cachedData.TryGetValue(key, out var data))
            {
                return data as T;
            }
            return null;
        }

        public T Get<T>() where T : class
        {
            return Get<T>(typeof(T).FullName);
        }

        public T Pop<T>(string key) where T : class
        {
            if (_cachedData.TryGetValue(key, out var data))
            {
                _cachedData.Remove(key);
                return data as T;
            }
            return null;
        }
        public T Pop<T>() where T : class
        {
            return Pop<T>(typeof(T).FullName);
        }

        public bool Remove<T>()
        {
            return Remove(typeof(T).FullName);
        }

        public bool Remove(string key)
        {
            if (_cachedData.TryGetValue(key, out var oldData))
            {
                DisposeIfNeeded(oldData);
                _cachedData.Remove(key);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Disposes every disposable entry before emptying the store.
        /// </summary>
        public void Clear()
        {
            foreach (var data in _cachedData.Values)
            {
                DisposeIfNeeded(data);
            }
            _cachedData.Clear();
        }

        private void DisposeIfNeeded(object obj)
        {
            if (obj is IDisposable disposable)
                disposable.Dispose();
        }
    }
}
