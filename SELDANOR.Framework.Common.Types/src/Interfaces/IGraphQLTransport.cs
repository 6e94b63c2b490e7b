/*
 * Sends GraphQL text with optional variables and header pairs, returning the status code and body
 * text.
 */
using System.Net;

namespace SELDANOR.Framework.Common.Types.Interfaces;

public interface IGraphQLTransport
{
    Task<(HttpStatusCode Status, string Body)>
        ExecuteAsync(string graphql, object? variables = null, params (string key, string value)[] headers);
}
