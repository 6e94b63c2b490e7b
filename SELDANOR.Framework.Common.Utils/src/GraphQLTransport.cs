/*
 * Wraps a GraphQL query and its optional variables in the usual JSON body and posts it through the
 * injected IHttpUtils to a fixed path, returning only the status and body.
 */
using Newtonsoft.Json;
using SELDANOR.Framework.Common.Types.Interfaces;
using System.Net;

namespace SELDANOR.Framework.Common.Utils;

public sealed class GraphQLTransport : IGraphQLTransport
{
    private readonly IHttpUtils _http;
    private readonly IRSLogger _logger;
    private readonly string _graphqlPath;

    public GraphQLTransport(IRSLogger logger, IHttpUtils http, string graphqlPath = "/graphql/")
    {
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _logger = logger;
        _graphqlPath = graphqlPath;
    }

    public async Task<(HttpStatusCode Status, string Body)>
        ExecuteAsync(string graphql, object? variables = null, params (string key, string value)[] headers)
    {
        if (string.IsNullOrWhiteSpace(graphql))
            throw new ArgumentException("GraphQL payload must not be empty", nameof(graphql));

        // When variables is null, the key is left out of the JSON instead of being sent as null.
        var payload = variables != null
            ? new { query = graphql, variables }
            : (object)new { query = graphql };

        var json = JsonConvert.SerializeObject(payload);

        // Response headers from the HTTP call are discarded.
        var (status, body, _) = await _http.HttpPostAsync(_graphqlPath, json, headers);

        return (status, body);
    }
}
