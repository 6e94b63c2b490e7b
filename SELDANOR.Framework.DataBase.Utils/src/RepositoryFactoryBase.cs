/*
 * Caches one repository per DTO type, built once by a subclass's Build<T> and returned by Get<T>;
 * the retry, batch and lead-time settings are kept for subclasses to use while building.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.DataBase.Interface;
using System.Collections.Concurrent;
using Unity;

namespace SELDANOR.Framework.DataBase.Utils;

public abstract class RepositoryFactoryBase : IRepositoryFactory
{
    protected readonly IUnityContainer _container;
    protected readonly IRSLogger _logger;
    protected readonly int _tryLimit;
    protected readonly int _tryIntervalInMilisecs;
    protected readonly int _batchSize;
    protected readonly int _leadTimeMilisecs;

    /// <summary>
    /// Keyed by DTO type; values are held as the non-generic interface, so Get&lt;T&gt; casts back.
    /// </summary>
    private readonly ConcurrentDictionary<Type, IRepository> _cachedRepositories;

    protected abstract IRepository<T> Build<T>() where T : IDto, new();

    public RepositoryFactoryBase(IUnityContainer container, IRSLogger logger, int tryLimit, int tryIntervalInMilisecs,
        int batchSize, int leadTimeMilisecs)
    {
        _container = container;
        _logger = logger;
        _tryLimit = tryLimit;
        _tryIntervalInMilisecs = tryIntervalInMilisecs;
        _batchSize = batchSize;
        _leadTimeMilisecs = leadTimeMilisecs;

        _cachedRepositories = [];
    }

    public IRepository<T> Get<T>() where T : IDto, new()
    {
        // Concurrent first calls may each run Build<T>, but only one result is stored and
        // returned.
        return (IRepository<T>)_cachedRepositories.GetOrAdd(typeof(T), type => Build<T>());
    }
}
