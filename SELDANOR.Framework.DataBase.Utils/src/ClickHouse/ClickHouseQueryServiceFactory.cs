/*
 * Creates one ClickHouse query service per factory and hands the same instance back on every
 * request. The constructor only stores the logger, connection, database name and concurrency
 * limit. The service itself is built from those fields the first time Get is called. Subclasses
 * can override CreateQueryService to build a different service from the same stored fields.
 */
using ClickHouse.Client.ADO;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.DataBase.Interface;
using Unity;

namespace SELDANOR.Framework.DataBase.Utils.ClickHouse
{
    public class ClickHouseQueryServiceFactory : ITimeStreamQueryFactory
    {
        protected readonly IUnityContainer _container;
        protected readonly IRSLogger _logger;
        protected readonly ClickHouseConnection _clickHouseConnection;
        protected readonly string _database;
        protected readonly int _maxConcurrentQueries;
        private readonly Lazy<ITimeStreamQueryBase> _query;

        public ClickHouseQueryServiceFactory(IUnityContainer container, IRSLogger logger, ClickHouseConnection clickHouseConnection, string database, int maxConcurrentQueries)
        {
            _container = container;
            _logger = logger;
            _clickHouseConnection = clickHouseConnection;
            _database = database;
            _maxConcurrentQueries = maxConcurrentQueries;
            // Lazy with only a factory delegate is thread-safe by default, so concurrent first
            // calls to Get still run CreateQueryService once. If CreateQueryService throws, that
            // exception is cached and rethrown by every later Get.
            _query = new Lazy<ITimeStreamQueryBase>(CreateQueryService);
        }

        public ITimeStreamQueryBase Get()
        {
            return _query.Value;
        }

        protected virtual ITimeStreamQueryBase CreateQueryService()
        {
            return new ClickHouseQueryService(_logger, _clickHouseConnection, _database, _maxConcurrentQueries);
        }
    }

}
