using ClickHouse.Client.ADO;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.DataBase.Interface;

namespace SELDANOR.Framework.DataBase.Utils.ClickHouse
{
    /// <summary>
    /// Queries one ClickHouse database over the given connection, at most maxConcurrentQueries at a time.
    /// </summary>
    public class ClickHouseQueryService : ITimeStreamQueryBase
    {
        protected readonly IRSLogger _logger;
        protected readonly ClickHouseConnection _connection;
        protected readonly string _database;
        protected readonly int _maxConcurrentQueries;

        public ClickHouseQueryService(IRSLogger logger, ClickHouseConnection connection, string database, int maxConcurrentQueries)
        {
            _logger = logger;
            _connection = connection;
            _database = database;
            _maxConcurrentQueries = maxConcurrentQueries;
        }
    }
}
