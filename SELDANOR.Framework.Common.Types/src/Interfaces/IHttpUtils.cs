/*
 * HTTP GET and POST helpers. Each takes a URI and header pairs, and POST also takes optional JSON
 * text. Each returns the status code, a text or byte body, and an array of string pairs.
 */
using System.Net;

namespace SELDANOR.Framework.Common.Types.Interfaces;

public interface IHttpUtils
{
    Task<(HttpStatusCode, string, (string, string)[])>
        HttpGetAsync(string baseRelativeUri, params (string key, string value)[] requestHeaders);

    Task<(HttpStatusCode, string, (string, string)[])>
        HttpPostAsync(string baseRelativeUri, string? json, params (string key, string value)[] requestHeaders);

    Task<(HttpStatusCode, byte[], (string, string)[])>
        HttpGetBytesAsync(string baseRelativeUri, params (string key, string value)[] requestHeaders);
}
