/*
 * Keeps what queries against one ClickHouse database need: a logger, a connection, the database
 * name and a cap on concurrent queries, each stored as given.
 */
using ClickHouse.Client.ADO;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.DataBase.Interface;

namespace SELDANOR.Framework.DataBase.Utils.ClickHouse
{
    /// <summary>
    /// The query service of one ClickHouse database: its connection, name and concurrency cap.
    /// </summary>
    public class ClickHouseQueryService : ITimeStreamQueryBase
    {
        /// <summary>
        /// The fields are protected and readonly, so subclasses share them but cannot replace them
        /// after construction.
        /// </summary>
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
