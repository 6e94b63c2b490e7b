/*
 * Tests the database utilities without touching data. They check that the repository factory
 * builds one repository per entity type and reuses it, that the ClickHouse query service factory
 * keeps one service per factory instance, and that the ClickHouse retry policy tells transient
 * errors from permanent ones.
 */
using System.Net;
using System.Net.Sockets;
using ClickHouse.Client.ADO;
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Common.Utils;
using SELDANOR.Framework.DataBase.Interface;
using SELDANOR.Framework.DataBase.Utils.ClickHouse;
using Unity;

namespace SELDANOR.Framework.DataBase.Utils.Tests;

public class DataBaseUtilsTests
{
    private static readonly RSLog4NetLogger Logger = new(100, 200, "log4net.config", 1000);

    /// <summary>
    /// Empty DTOs that serve only as distinct type keys for the factory.
    /// </summary>
    public class Quote : IDto { public Filter ToFilter() => null; }
    public class Trade : IDto { public Filter ToFilter() => null; }

    /// <summary>
    /// A stub whose members all throw; the tests check only its identity and type.
    /// </summary>
    private class Repository<T> : IRepository<T>
    {
        public IAsyncEnumerable<T> FindAsync(Filter filter, Sort sort, Paginate paginate) => throw new NotSupportedException();
        public void Cache(T entity) => throw new NotSupportedException();
        public Task FlushAsync() => throw new NotSupportedException();
        public IAsyncEnumerable<T> DeleteAndGetAsync(Filter filter) => throw new NotSupportedException();
    }

    private class Factory() : RepositoryFactoryBase(new UnityContainer(), Logger, 3, 10, 100, 200)
    {
        public int Builds;
        /// <summary>
        /// Counts how often the base factory asks for a new repository, which shows whether results
        /// are cached.
        /// </summary>
        protected override IRepository<T> Build<T>()
        {
            Builds++;
            return new Repository<T>();
        }
    }

    [Fact]
    public void RepositoryFactoryBuildsOneRepositoryPerType()
    {
        var factory = new Factory();

        // Two Get<Quote> calls return the same instance and Trade is built once, so Builds ends at
        // 2.
        Assert.Same(factory.Get<Quote>(), factory.Get<Quote>());
        Assert.IsType<Repository<Trade>>(factory.Get<Trade>());
        Assert.Equal(2, factory.Builds);
    }

    [Fact]
    public void QueryServiceFactoryHandsOutOneServicePerFactory()
    {
        using var connection = new ClickHouseConnection("Host=127.0.0.1;Port=8123");
        ClickHouseQueryServiceFactory Create() => new(new UnityContainer(), Logger, connection, "market", 4);
        var factory = Create();

        Assert.IsType<ClickHouseQueryService>(factory.Get());
        Assert.Same(factory.Get(), factory.Get());
        // A second factory hands out a different service, so the caching lives in each factory
        // instance, not in shared static state.
        Assert.NotSame(factory.Get(), Create().Get());
    }

    /// <summary>
    /// The first three cases must be retried: a 503, a socket connection reset wrapped as an inner
    /// exception, and a message carrying code 202. The code 62 syntax error must not be retried.
    /// </summary>
    public static TheoryData<Exception, bool> Errors => new()
    {
        { new HttpRequestException("busy", null, HttpStatusCode.ServiceUnavailable), true },
        { new InvalidOperationException("query failed", new SocketException((int)SocketError.ConnectionReset)), true },
        { new Exception("Code: 202. DB::Exception"), true },
        { new InvalidOperationException("Code: 62. DB::Exception: Syntax error"), false },
    };

    [Theory, MemberData(nameof(Errors))]
    public void RetryPolicyRetriesOnlyTransientErrors(Exception error, bool retry) =>
        Assert.Equal(retry, ClickHouseRetryPolicy.IsRetryByException(error));
}
