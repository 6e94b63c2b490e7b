/*
 * Tests the web service base end to end. WebServiceFixture starts one host on a free loopback port
 * for the whole test class. An in-memory repository factory sits behind the GraphQL query and
 * mutation types, and JWTs are signed with a key the fixture also publishes as JWKS. Tests call
 * SendAsync with a token from Token, which uses the fixture's issuer, audience and key unless a
 * test overrides one to make a bad token. Repository rows are state shared across the tests of the
 * class, and tests seed and read them directly. DataLoaderTests uses the same repositories to
 * check LoadChild without a host.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Sockets;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.DataBase.Interface;
using SELDANOR.Framework.Service.Interface;
using SELDANOR.Framework.Service.Utils.DI;
using SELDANOR.Framework.Service.Utils.GraphQL;
using SELDANOR.Framework.Service.Utils.Service;
using SELDANOR.Framework.Service.Utils.Types;
using SELDANOR.Framework.Service.Utils.Utils;
using Unity;

namespace SELDANOR.Framework.Service.Utils.Tests;

/// <summary>
/// An organization-scoped entity keyed by Id. Children is filled by LoadChild from ChildDto rows
/// whose ItemId equals Id, and Duration exercises the TimeSpan GraphQL type.
/// </summary>
public class ItemDto : OrganizationBaseDto
{
    [UniqueKey] public string Id { get; set; }
    public string Name { get; set; }
    public TimeSpan Duration { get; set; }
    public IEnumerable<ChildDto> Children { get; set; }
}

public class ChildDto : IdentityDto
{
    [UniqueKey] public string Id { get; set; }
    public string ItemId { get; set; }
}

/// <summary>
/// Rows kept in lists per type; filters are read as the equality, And and Or trees that the GraphQL bases build.
/// </summary>
public class MemoryRepositoryFactory : IRepositoryFactory
{
    /// <summary>
    /// Holds one repository per DTO type, created on the first Get and returned on every later one,
    /// so the host and the tests see the same lists.
    /// </summary>
    private readonly Dictionary<Type, object> _repositories = new();

    public IRepository<T> Get<T>() where T : IDto, new()
    {
        // Locked because host request threads and test code may call Get at the same time. The
        // assignment expression stores the new repository and yields it in one step.
        lock (_repositories)
            return (MemoryRepository<T>)(_repositories.TryGetValue(typeof(T), out var r) ? r : _repositories[typeof(T)] = new MemoryRepository<T>());
    }

    public class MemoryRepository<T> : IRepository<T> where T : IDto
    {
        /// <summary>
        /// Public so tests can seed and inspect rows. Writes go to _cached through Cache and reach
        /// Rows only on FlushAsync.
        /// </summary>
        public readonly List<T> Rows = new();
        private readonly List<T> _cached = new();

        /// <summary>
        /// A null filter matches every row. A filter with child Fields combines them with All for
        /// And, and with Any for every other operator. A leaf compares the named property with the
        /// value by their ToString forms, so 5 and "5" match. A Property that T lacks leaves
        /// GetProperty null, and GetValue then throws NullReferenceException.
        /// </summary>
        private static bool Matches(Filter filter, T row) => filter is null || (filter.Fields is { Length: > 0 }
            ? filter.Operator == BooleanOperator.And ? filter.Fields.All(f => Matches(f, row)) : filter.Fields.Any(f => Matches(f, row))
            : Equals(typeof(T).GetProperty(filter.Property)!.GetValue(row)?.ToString(), filter.Value?.ToString()));

        public IAsyncEnumerable<T> FindAsync(Filter filter, Sort sort, Paginate paginate)
        {
            // The filter is applied first, then pagination: a null paginate means skip 0 and no
            // limit. ToArray copies the result under the lock, so enumerating later does not see
            // concurrent changes.
            lock (Rows)
                return Rows.Where(r => Matches(filter, r)).Skip(paginate?.Skip ?? 0).Take(paginate?.Limit ?? int.MaxValue).ToArray().ToAsyncEnumerable();
        }

        /// <summary>
        /// Takes the Rows lock, not a lock on _cached, so a single lock guards both lists.
        /// </summary>
        public void Cache(T entity) { lock (Rows) _cached.Add(entity); }

        public Task FlushAsync()
        {
            lock (Rows)
            {
                // A flush works as an upsert. Rows matched by any cached entity's own ToFilter are
                // removed, then all cached entities are appended. In the GraphQL test, setItem "n"
                // adds one row and leaves "a" and "b" untouched.
                Rows.RemoveAll(r => _cached.Any(c => Matches(c.ToFilter(), r)));
                Rows.AddRange(_cached);
                _cached.Clear();
            }
            return Task.CompletedTask;
        }

        public IAsyncEnumerable<T> DeleteAndGetAsync(Filter filter)
        {
            lock (Rows)
            {
                // Materialized before RemoveAll, so the deleted set is fixed before the list
                // changes. That same array is returned to the caller.
                var deleted = Rows.Where(r => Matches(filter, r)).ToArray();
                Rows.RemoveAll(deleted.Contains);
                return deleted.ToAsyncEnumerable();
            }
        }
    }
}

/// <summary>
/// Passes the same factory for both repository arguments, so both of QueryBase's repository slots
/// read the same lists.
/// </summary>
public class ItemQuery(IHttpContextAccessor accessor, IRepositoryFactory repositories)
    : QueryBase(accessor, null!, repositories, repositories, 100)
{
    public async Task<ItemDto[]> GetItems()
    {
        // No filter, sort or page is passed, yet the GraphQL test receives only the caller's
        // organization's items.
        var items = await QueryEntitiesAsync<ItemDto>(null, null, null);
        // Sets each item's Children to the child rows whose ItemId equals the item's Id. In the
        // test, "a" gets a1 and a2, and b1 is not loaded because "b" was not returned.
        await items.LoadChild<ItemDto, ChildDto>(_dataStoreRepositoryFactory, x => x.Children, x => x.Id, x => x.ItemId);
        return items;
    }
}

public class ItemMutation(IHttpContextAccessor accessor, IRepositoryFactory repositories)
    : MutationBase(accessor, null!, repositories, repositories, 100)
{
    /// <summary>
    /// The client supplies organizationId, but the test shows the stored and returned item carries
    /// the caller's organization instead (org2 requested, org1 returned).
    /// </summary>
    public Task<ItemDto> SetItem(string id, string organizationId) => Set(new ItemDto { Id = id, OrganizationId = organizationId });

    /// <summary>
    /// The filter names only the id. Deleting org2's "b" as an org1 caller still returns an empty
    /// list and leaves the row in place.
    /// </summary>
    public Task<ItemDto[]> DeleteItem(string id) => Delete<ItemDto>(Filter.Build<ItemDto>(x => x.Id == id));
}

/// <summary>
/// The web service under test: Kestrel on 127.0.0.1 with JWT auth trusting the issuer {address}/issuer and the audience
/// web-test, a policy-guarded endpoint, GraphQL, and the JWKS served at /{any issuer name}/.well-known/jwks.json.
/// </summary>
public sealed class WebServiceFixture : IAsyncLifetime
{
    /// <summary>
    /// Signs every token Token makes by default and is published by the JWKS route. Its KeyId "k1"
    /// is the kid written into both the token header and the key set.
    /// </summary>
    private readonly RsaSecurityKey _key = new(RSA.Create(2048)) { KeyId = "k1" };
    private IHost _host = null!;
    public readonly MemoryRepositoryFactory Repositories = new();
    public HttpClient Client = null!;
    public string Issuer = null!;

    private sealed class Service(WebServiceFixture fixture, IRSLogger logger) : WebServiceBase(logger, "web-test")
    {
        /// <summary>
        /// ToFilter is ignored on both object types to keep it out of the schema.
        /// DotNetTimeSpanType with TimeSpanInterceptor is what lets the test read a 90-minute
        /// Duration as "01:30:00".
        /// </summary>
        protected override void ConfigureTransportServices(IServiceCollection services) => services
            .AddSingleton<IRepositoryFactory>(fixture.Repositories)
            .AddGraphQLServer().AddQueryType<ItemQuery>().AddMutationType<ItemMutation>()
            .AddObjectType<ItemDto>(d => d.Ignore(x => x.ToFilter())).AddObjectType<ChildDto>(d => d.Ignore(x => x.ToFilter()))
            .AddType<DotNetTimeSpanType>().TryAddTypeInterceptor<TimeSpanInterceptor>();

        protected override void ConfigureEndpoints(IEndpointRouteBuilder endpoints)
        {
            // ExportParameters(false) exports only the public modulus and exponent, which are
            // base64url-encoded into the key entry.
            var rsa = fixture._key.Rsa.ExportParameters(false);
            endpoints.MapGet("/{issuer}/.well-known/jwks.json", () => Results.Json(new
            {
                keys = new[] { new { kty = "RSA", kid = "k1", use = "sig", alg = "RS256", n = Base64UrlEncoder.Encode(rsa.Modulus), e = Base64UrlEncoder.Encode(rsa.Exponent) } }
            }));
            // The test shows the role claim "admin" passes this policy with 200, while "user" is
            // authenticated but refused with 403.
            endpoints.MapGet("/admin", () => "admin area").RequireAuthorization(PolicyType.CUSTOMER_ADMIN);
            endpoints.MapGraphQL();
        }

        /// <summary>
        /// Only fixture.Issuer and the audience "web-test" are trusted. The builder reads Issuer
        /// when it is called, which is why InitializeAsync sets Issuer before building the host.
        /// </summary>
        protected override IAuthBuilder CreateAuthBuilder(IUnityContainer container) => new JwtKeyEndpointAuthBuilder(
            new CognitoJwksSigningKeyProvider(new HttpClient(), new MemoryCache(new MemoryCacheOptions()), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10)),
            [fixture.Issuer], ["web-test"]);

        public override IDependencyRegistration CreateDependencyRegistration(IUnityContainer container, string serviceTypeName) =>
            new Registration(serviceTypeName, _logger, container);
    }

    private sealed class Registration(string name, IRSLogger logger, IUnityContainer container)
        : DependencyRegistrationBase(name, logger, container, null!)
    {
        /// <summary>
        /// Puts the logger into the container under the service's registration name. The policy
        /// test checks it in LazyContainer.Container under "web-test".
        /// </summary>
        public override void Register() => _container.RegisterInstance(_registrationName, _logger);
    }

    /// <summary>
    /// xUnit calls this once before the first test of the class and DisposeAsync after the last
    /// one.
    /// </summary>
    public async Task InitializeAsync()
    {
        var logger = new UnityContainer().GetLogger(10, 100, "log4net.config", 100);
        // Binding port 0 makes the operating system pick a free loopback port. The listener is
        // stopped right away so Kestrel can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        // The issuer URL points back at this host. Fetching signing keys for it reaches the JWKS
        // route, as the cached-keys test shows by getting "k1".
        Issuer = $"{address}/issuer";
        // The startup factory creates Service with this fixture, so its service, endpoint and auth
        // setup can read the fixture's repositories, key and issuer.
        _host = Host.CreateDefaultBuilder().ConfigureWebHostDefaults(web => web
            .UseUrls(address).UseStartup(_ => new Service(this, logger))).Build();
        await _host.StartAsync();
        Client = new HttpClient { BaseAddress = new Uri(address) };
    }

    /// <summary>
    /// Five custom claims carry the organization, principal and role. Tokens last five minutes.
    /// Passing signingKey, issuer or audience builds the tokens that tests expect to be refused.
    /// </summary>
    public string Token(string organizationId, string role, SecurityKey? signingKey = null, string? issuer = null, string audience = "web-test") =>
        new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(issuer ?? Issuer, audience,
            [
                new Claim("custom:organization_id", organizationId), new Claim("custom:principal_id", "p1"),
                new Claim("custom:organization_type", "customer"), new Claim("custom:role_type", role), new Claim("custom:principal_type", "human")
            ],
            expires: DateTime.UtcNow.AddMinutes(5), signingCredentials: new SigningCredentials(signingKey ?? _key, SecurityAlgorithms.RsaSha256)));

    /// <summary>
    /// HttpClient.SendAsync does not throw on error statuses, so 401 and 403 come back as values
    /// together with the body text.
    /// </summary>
    public async Task<(HttpStatusCode, string)> SendAsync(HttpMethod method, string path, string? token, string? body = null)
    {
        var request = new HttpRequestMessage(method, path);
        if (token != null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (body != null)
            request.Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");
        var response = await Client.SendAsync(request);
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    public async Task DisposeAsync()
    {
        await _host.StopAsync();
        _host.Dispose();
    }
}

/// <summary>
/// IClassFixture shares one WebServiceFixture, and so one host and one set of rows, among every
/// test in this class.
/// </summary>
public class WebServiceTests(WebServiceFixture web) : IClassFixture<WebServiceFixture>
{
    [Fact]
    public async Task PoliciesPassAValidTokenOfTheRightRoleAndRefuseOthers()
    {
        // Reusing KeyId "k1" makes the token name a published key while its signature fails to
        // verify, so the request gets 401 rather than 403.
        var otherKey = new RsaSecurityKey(RSA.Create(2048)) { KeyId = "k1" };

        // Four cases are checked: the right role gets 200 and the body, a wrong role gets 403, no
        // token gets 401, and a foreign signature gets 401.
        Assert.Equal((HttpStatusCode.OK, "admin area"), await web.SendAsync(HttpMethod.Get, "/admin", web.Token("org1", "admin")));
        Assert.Equal(HttpStatusCode.Forbidden, (await web.SendAsync(HttpMethod.Get, "/admin", web.Token("org1", "user"))).Item1);
        Assert.Equal(HttpStatusCode.Unauthorized, (await web.SendAsync(HttpMethod.Get, "/admin", null)).Item1);
        Assert.Equal(HttpStatusCode.Unauthorized, (await web.SendAsync(HttpMethod.Get, "/admin", web.Token("org1", "admin", otherKey))).Item1);
        Assert.True(LazyContainer.Container.IsRegistered<IRSLogger>("web-test"));
    }

    [Fact]
    public async Task TokensOfAnIssuerOrAudienceNotConfiguredAreRefused()
    {
        // One token comes from an issuer that is not configured and one targets an audience that
        // is not configured. The REST endpoint answers 401, while GraphQL reports the failure in
        // an "errors" body.
        foreach (var token in new[] { web.Token("org1", "admin", issuer: web.Issuer + "-other"), web.Token("org1", "admin", audience: "other-service") })
        {
            Assert.Equal(HttpStatusCode.Unauthorized, (await web.SendAsync(HttpMethod.Get, "/admin", token)).Item1);
            Assert.Contains("errors", (await GraphQLAsync("{ items { id } }", token)).Item2);
        }
    }

    [Fact]
    public async Task CachedKeysAreNullUntilTheIssuersKeysAreFetched()
    {
        // A fresh provider with its own cache, so nothing fetched by the host is visible to it.
        var provider = new CognitoJwksSigningKeyProvider(new HttpClient(), new MemoryCache(new MemoryCacheOptions()), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10));

        Assert.Null(provider.GetCachedKeys(web.Issuer));
        await provider.GetSigningKeysAsync(web.Issuer);
        // Fetching fills the cache for that issuer with the single published key.
        Assert.Equal("k1", Assert.Single(provider.GetCachedKeys(web.Issuer)).KeyId);
    }

    /// <summary>
    /// Posts {"query": ...} as JSON to the GraphQL endpoint.
    /// </summary>
    private Task<(HttpStatusCode, string)> GraphQLAsync(string query, string? token) =>
        web.SendAsync(HttpMethod.Post, "/graphql", token, System.Text.Json.JsonSerializer.Serialize(new { query }));

    [Fact]
    public async Task GraphQLReadsAndWritesOnlyTheCallersOrganization()
    {
        // Reads the same repository instance the host uses, because Get returns the stored one.
        var items = (MemoryRepositoryFactory.MemoryRepository<ItemDto>)web.Repositories.Get<ItemDto>();
        items.Rows.AddRange([
            new ItemDto { Id = "a", OrganizationId = "org1", Duration = TimeSpan.FromMinutes(90) },
            new ItemDto { Id = "b", OrganizationId = "org2" }]);
        ((MemoryRepositoryFactory.MemoryRepository<ChildDto>)web.Repositories.Get<ChildDto>()).Rows.AddRange([
            new ChildDto { Id = "a1", ItemId = "a" }, new ChildDto { Id = "a2", ItemId = "a" }, new ChildDto { Id = "b1", ItemId = "b" }]);
        var token = web.Token("org1", "user");

        var (_, read) = await GraphQLAsync("{ items { id duration children { id } } }", token);
        // Only org1's "a" comes back, with its two children and a 90-minute Duration written as
        // "01:30:00".
        Assert.Equal("{\"data\":{\"items\":[{\"id\":\"a\",\"duration\":\"01:30:00\",\"children\":[{\"id\":\"a1\"},{\"id\":\"a2\"}]}]}}", read);

        var (_, written) = await GraphQLAsync("mutation { setItem(id: \"n\", organizationId: \"org2\") { id organizationId } }", token);
        Assert.Equal("{\"data\":{\"setItem\":{\"id\":\"n\",\"organizationId\":\"org1\"}}}", written);

        var (_, deleted) = await GraphQLAsync("mutation { deleteItem(id: \"b\") { id } }", token);
        Assert.Equal("{\"data\":{\"deleteItem\":[]}}", deleted);
        // Sorted so the check does not depend on list order. "b" survived the delete and "n" was
        // stored under org1.
        Assert.Equal(["a:org1", "b:org2", "n:org1"], items.Rows.Select(x => $"{x.Id}:{x.OrganizationId}").Order());

        // Without a token, GraphQL answers with errors instead of data.
        Assert.Contains("errors", (await GraphQLAsync("{ items { id } }", null)).Item2);
    }
}

/// <summary>
/// Calls LoadChild directly on arrays, with one-row repositories and no host.
/// </summary>
public class DataLoaderTests
{
    /// <summary>
    /// A node that is its own child type, with string keys (Name, ParentName) and int keys (Num,
    /// ParentNum).
    /// </summary>
    public class NodeDto : IdentityDto
    {
        public string Name { get; set; }
        public string ParentName { get; set; }
        public int Num { get; set; }
        public int ParentNum { get; set; }
        public NodeDto Child { get; set; }
    }

    private static MemoryRepositoryFactory Repositories(NodeDto row)
    {
        var repositories = new MemoryRepositoryFactory();
        ((MemoryRepositoryFactory.MemoryRepository<NodeDto>)repositories.Get<NodeDto>()).Rows.Add(row);
        return repositories;
    }

    [Fact]
    public async Task SingleChildFormLeavesAChildlessParentNull()
    {
        // Only p1 has a child row. The single-child form sets p2's Child to nothing and leaves it
        // null.
        NodeDto[] parents = [new() { Name = "p1" }, new() { Name = "p2" }];
        await parents.LoadChild<NodeDto, NodeDto>(Repositories(new() { Name = "c", ParentName = "p1" }), x => x.Child, x => x.Name, x => x.ParentName);
        Assert.Equal("c", parents[0].Child.Name);
        Assert.Null(parents[1].Child);
    }

    [Fact]
    public async Task KeysOfAValueTypeAreReadThroughTheConversion()
    {
        NodeDto[] parents = [new() { Num = 1 }];
        // The int keys 1 and 1 match, and the memory repository compares them by their ToString
        // forms.
        await parents.LoadChild<NodeDto, NodeDto>(Repositories(new() { Num = 3, ParentNum = 1 }), x => x.Child, x => x.Num, x => x.ParentNum);
        Assert.Equal(3, parents[0].Child.Num);
    }
}
