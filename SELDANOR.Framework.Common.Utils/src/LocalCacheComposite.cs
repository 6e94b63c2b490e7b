/*
 * Forwards every cache operation to each child cache, in the order they were passed in. The async
 * methods await each child before calling the next one, so an exception from one child stops the
 * call from reaching the children after it. With no children, every method does nothing.
 */
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.Framework.Common.Utils
{
    public class LocalCacheComposite<T> : ILocalCache<T>
    {
        private readonly ILocalCache<T>[] _caches;

        /// <summary>
        /// The array is stored as given, not copied, so if the caller changes it later, that
        /// changes which caches receive calls.
        /// </summary>
        public LocalCacheComposite(params ILocalCache<T>[] caches)
        {
            _caches = caches;
        }

        public void Cache(T entity)
        {
            foreach (var cache in _caches)
                cache.Cache(entity);
        }

        public void Cache(IEnumerable<T> entities)
        {
            // The same sequence goes to every child, so a lazy sequence is enumerated once per
            // child.
            foreach (var cache in _caches)
                cache.Cache(entities);
        }

        public async Task FlushAsync()
        {
            foreach (var cache in _caches)
                await cache.FlushAsync();
        }

        public async Task InsertAsync(T entity)
        {
            foreach (var cache in _caches)
                await cache.InsertAsync(entity);
        }

        public async Task InsertAsync(IEnumerable<T> entities)
        {
            foreach (var cache in _caches)
                await cache.InsertAsync(entities);
        }

        public async Task UpdateAsync(T entity)
        {
            foreach (var cache in _caches)
                await cache.UpdateAsync(entity);
        }

        public async Task UpdateAsync(IEnumerable<T> entities)
        {
            foreach (var cache in _caches)
                await cache.UpdateAsync(entities);
        }

        public async Task SetAsync(T entity)
        {
            foreach (var cache in _caches)
                await cache.SetAsync(entity);
        }

        public async Task SetAsync(IEnumerable<T> entities)
        {
            foreach (var cache in _caches)
                await cache.SetAsync(entities);
        }
    }
}
