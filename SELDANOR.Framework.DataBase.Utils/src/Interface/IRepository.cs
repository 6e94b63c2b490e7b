using SELDANOR.Framework.Common.Types;

namespace SELDANOR.Framework.DataBase.Interface;

/// <summary>
/// Any repository, whatever type it stores.
/// </summary>
public interface IRepository
{
}

/// <summary>
/// Cached entities are written on FlushAsync; a null sort or paginate leaves that step out.
/// </summary>
public interface IRepository<T> : IRepository
{
    IAsyncEnumerable<T> FindAsync(Filter filter, Sort sort, Paginate paginate);

    void Cache(T entity);

    Task FlushAsync();

    IAsyncEnumerable<T> DeleteAndGetAsync(Filter filter);
}
