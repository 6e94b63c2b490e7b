/*
 * Caches entities of T and flushes them. It also offers async insert, update and set, each taking
 * either one entity or a sequence.
 */
namespace SELDANOR.Framework.Common.Types.Interfaces;

public interface ILocalCache<T>
{
    void Cache(T entity);
    void Cache(IEnumerable<T> entities);
    Task FlushAsync();
    Task InsertAsync(T entity);
    Task InsertAsync(IEnumerable<T> entities);
    Task UpdateAsync(T entity);
    Task UpdateAsync(IEnumerable<T> entities);
    Task SetAsync(T entity);
    Task SetAsync(IEnumerable<T> entities);
}
