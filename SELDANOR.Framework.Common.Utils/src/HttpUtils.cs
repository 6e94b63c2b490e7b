/*
 * Wraps one HttpClient with an optional base URI, fixed query parameters, a token-bucket rate
 * limiter and an optional Polly retry, all set up in the constructor. Each public call resolves
 * its URI through BuildUri, which appends the configured query parameters. It then sends inside
 * the shared pipeline, so every attempt, retries included, waits for a rate-limit token. Response
 * headers and content headers are flattened into one key/value pair per value.
 */
using Polly;
using SELDANOR.Framework.Common.Types.Interfaces;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.RateLimiting;

namespace SELDANOR.Framework.Common.Utils;

[ExcludeFromCodeCoverage]
public class HttpUtils : IHttpUtils, IDisposable
{
    private readonly IRSLogger _logger;
    private readonly HttpClient _httpClient;
    private readonly Uri? _baseUri;
    private readonly (string key, string value)[] _queryParams;
    private readonly TokenBucketRateLimiter _rateLimiter;
    private readonly Polly.ResiliencePipeline<HttpResponseMessage> _pipeline;

    public HttpUtils(
        IRSLogger logger,
        string baseUri,
        int timeoutInMilisecs,
        int ratePerSecondLimit,
        int tryLimit,
        params (string key, string value)[] queryParams)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // An empty baseUri is allowed, but then every call must pass an absolute HTTP or HTTPS URI
        // or BuildUri throws.
        if (!string.IsNullOrWhiteSpace(baseUri))
        {
            if (!Uri.TryCreate(baseUri, UriKind.Absolute, out var parsedBaseUri)
                || (parsedBaseUri.Scheme != Uri.UriSchemeHttp && parsedBaseUri.Scheme != Uri.UriSchemeHttps))
            {
                throw new ArgumentException(
                    $"Base URI must be an absolute HTTP/HTTPS URI. Value: '{baseUri}'.",
                    nameof(baseUri));
            }

            var normalizedBaseUri = parsedBaseUri.AbsoluteUri.EndsWith('/')
                ? parsedBaseUri.AbsoluteUri
                : parsedBaseUri.AbsoluteUri + "/";

            _baseUri = new Uri(normalizedBaseUri, UriKind.Absolute);
        }

        if (timeoutInMilisecs <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(timeoutInMilisecs), "Timeout must be greater than zero.");
        }

        if (ratePerSecondLimit <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(ratePerSecondLimit), "Rate limit must be greater than zero.");
        }

        if (tryLimit < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(tryLimit), "Try limit cannot be negative.");
        }

        // A null params array becomes empty, and pairs with a blank key or a null value are
        // dropped here once instead of on every request.
        _queryParams = queryParams?
            .Where(x => !string.IsNullOrWhiteSpace(x.key) && x.value != null)
            .ToArray() ?? [];

        var httpHandler = new HttpClientHandler()
        {
            MaxConnectionsPerServer = 100
        };

        _httpClient = new HttpClient(httpHandler)
        {
            Timeout = TimeSpan.FromMilliseconds(timeoutInMilisecs)
        };

        if (_baseUri != null)
        {
            _httpClient.BaseAddress = _baseUri;
        }

        // Configure rate limiting
        var isHighRate = ratePerSecondLimit >= 10;
        // At 10 or more per second, tokens refill every 100 ms in batches of rate/10 with integer
        // division, so 25 gives 2 tokens per 100 ms, a steady 20 per second; below 10, one token
        // arrives every 1000/rate ms, so 4 gives one every 250 ms.
        var period = isHighRate ? TimeSpan.FromMilliseconds(100) : TimeSpan.FromMilliseconds(1000d / ratePerSecondLimit);
        var permits = isHighRate ? Math.Max(1, ratePerSecondLimit / 10) : 1;

        // The bucket starts full and holds one second's worth of tokens, so a burst of up to the
        // rate passes at once; up to max(rate, 100) waiting calls queue in arrival order, and the
        // limiter rejects any beyond that.
        _rateLimiter = new TokenBucketRateLimiter(new TokenBucketRateLimiterOptions
        {
            TokenLimit = ratePerSecondLimit,
            QueueLimit = Math.Max(ratePerSecondLimit, 100),
            ReplenishmentPeriod = period,
            TokensPerPeriod = permits,
            AutoReplenishment = true,
            QueueProcessingOrder = QueueProcessingOrder.OldestFirst
        });

        var pipelineBuilder = new Polly.ResiliencePipelineBuilder<HttpResponseMessage>();

        // A try limit of zero adds no retry strategy at all; otherwise up to tryLimit retries
        // follow the first attempt, so 3 means at most four sends.
        if (tryLimit > 0)
        {
            pipelineBuilder.AddRetry(new Polly.Retry.RetryStrategyOptions<HttpResponseMessage>
            {
                MaxRetryAttempts = tryLimit,
                BackoffType = Polly.DelayBackoffType.Exponential,
                UseJitter = true,

                // Basic delay settings
                Delay = TimeSpan.FromSeconds(10),

                ShouldHandle = new Polly.PredicateBuilder<HttpResponseMessage>()
                    .Handle<HttpRequestException>()
                    .Handle<TaskCanceledException>()
                    .HandleResult(response =>
                        response.StatusCode == HttpStatusCode.TooManyRequests ||
                        response.StatusCode == HttpStatusCode.RequestTimeout ||
                        response.StatusCode == HttpStatusCode.BadGateway ||
                        response.StatusCode == HttpStatusCode.ServiceUnavailable ||
                        response.StatusCode == HttpStatusCode.GatewayTimeout ||
                        (int)response.StatusCode >= 500),
                OnRetry = args =>
                {
                    // The log line carries the exception message, or the status code when a
                    // response caused the retry; HttpClient timeouts surface as
                    // TaskCanceledException and are retried as well.
                    _logger.Log(
                        Types.Interfaces.RSLogLevel.Error,
                        $"HTTP retry #{args.AttemptNumber + 1} " +
                        $"after delay={args.RetryDelay.TotalSeconds:F2}s " +
                        $"due to {args.Outcome.Exception?.Message ?? args.Outcome.Result?.StatusCode.ToString()}");
                    return default;
                }
            });
        }

        // The limiter is added after the retry, so it sits inside it and each retry attempt takes
        // its own token instead of bypassing the limit.
        pipelineBuilder.AddRateLimiter(_rateLimiter);

        _pipeline = pipelineBuilder.Build();
    }

    /// <summary>
    /// Sends an HTTP GET request to the specified base-relative URI asynchronously, including optional request headers, and returns the
    /// response status code, content, and response headers.
    /// </summary>
    /// <param name="baseRelativeUri">The URI of the resource, relative to the base URI or absolute HTTP/HTTPS. If empty, the base URI is used.</param>
    /// <param name="requestHeaders">An optional collection of additional HTTP headers to include in the request, specified as key-value
    /// pairs.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a tuple with the HTTP status code,
    /// response body as a string, and a list of response headers as key-value pairs.</returns>
    public async Task<(HttpStatusCode, string, (string, string)[])>
        HttpGetAsync(string baseRelativeUri, params (string key, string value)[] requestHeaders)
    {
        var uri = BuildUri(baseRelativeUri);

        using var response = await _pipeline.ExecuteAsync(async (token) =>
        {
            // A new request is built inside the callback on each attempt because HttpClient
            // refuses to send the same HttpRequestMessage twice.
            using var request = new HttpRequestMessage(HttpMethod.Get, uri);
            AddHeaders(request, requestHeaders);
            return await _httpClient.SendAsync(request, token);
        });

        return await MapResponseAsync(response);
    }

    public async Task<(HttpStatusCode, string, (string, string)[])>
        HttpPostAsync(string baseRelativeUri, string? json, params (string key, string value)[] requestHeaders)
    {
        var uri = BuildUri(baseRelativeUri);

        using var response = await _pipeline.ExecuteAsync(async (token) =>
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, uri);
            AddHeaders(request, requestHeaders);

            // A null json sends the POST with no body and no content type.
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            return await _httpClient.SendAsync(request, token);
        });

        return await MapResponseAsync(response);
    }

    public async Task<(HttpStatusCode, byte[], (string, string)[])> HttpGetBytesAsync(
            string baseRelativeUri,
            params (string key, string value)[] requestHeaders)
    {
        var uri = BuildUri(baseRelativeUri);

        using var response = await _pipeline.ExecuteAsync(async (token) =>
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, uri);
            AddHeaders(request, requestHeaders);

            // ResponseHeadersRead returns once the headers arrive, so the retry decision rests on
            // the status code alone and the body is read afterwards by ReadAsByteArrayAsync.
            return await _httpClient.SendAsync(
                request,
                HttpCompletionOption.ResponseHeadersRead,
                token);
        });

        var headers = GetHeaders(response);
        var bytes = await response.Content.ReadAsByteArrayAsync();

        return (response.StatusCode, bytes, headers);
    }

    public void Dispose()
    {
        _httpClient.Dispose();
        _rateLimiter.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Adds headers to the request message.
    /// </summary>
    /// <param name="request">The HTTP request message to which headers will be added.</param>
    /// <param name="headers">The headers to add.</param>
    private static void AddHeaders(HttpRequestMessage request, (string key, string value)[]? headers)
    {
        // Every request asks for JSON and carries Upgrade-Insecure-Requests: 1 before any caller
        // headers are added. Caller headers with a blank key or a null value are skipped. Content
        // headers such as Content-Type are not allowed on request headers, so
        // TryAddWithoutValidation returns false and they are dropped without an error.
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        request.Headers.TryAddWithoutValidation("Upgrade-Insecure-Requests", "1");

        if (headers == null)
        {
            return;
        }

        foreach (var (key, value) in headers)
        {
            if (!string.IsNullOrWhiteSpace(key) && value != null)
            {
                request.Headers.TryAddWithoutValidation(key, value);
            }
        }
    }

    private Uri BuildUri(string? uri)
    {
        // The scheme check matters because on Unix a rooted path such as "/graphql/" parses as an
        // absolute file URI.
        if (!string.IsNullOrWhiteSpace(uri)
            && Uri.TryCreate(uri, UriKind.Absolute, out var absoluteUri)
            && (absoluteUri.Scheme == Uri.UriSchemeHttp || absoluteUri.Scheme == Uri.UriSchemeHttps))
        {
            return AppendQueryParams(absoluteUri);
        }

        if (_baseUri == null)
        {
            throw new InvalidOperationException(
                $"Cannot resolve URI '{uri}' because no base URI was configured. Supply an absolute HTTP/HTTPS URI.");
        }

        if (string.IsNullOrWhiteSpace(uri))
        {
            return AppendQueryParams(_baseUri);
        }
        else
        {
            var combinedUri = new Uri(_baseUri, uri);
            return AppendQueryParams(combinedUri);
        }
    }

    private Uri AppendQueryParams(Uri uri)
    {
        if (_queryParams.Length == 0)
        {
            return uri;
        }

        var builder = new UriBuilder(uri);
        // Configured parameters are appended after any query already on the URI, each escaped, so
        // an existing "a=1" plus (k, "v w") becomes "a=1&k=v%20w"; existing names are not
        // replaced, so a repeated key appears twice.
        var queryBuilder = new StringBuilder(builder.Query.TrimStart('?'));

        foreach (var (queryName, queryValue) in _queryParams)
        {
            if (queryBuilder.Length > 0)
            {
                queryBuilder.Append('&');
            }

            queryBuilder.Append(Uri.EscapeDataString(queryName));
            queryBuilder.Append('=');
            queryBuilder.Append(Uri.EscapeDataString(queryValue));
        }

        builder.Query = queryBuilder.ToString();

        return builder.Uri;
    }

    private static async Task<(HttpStatusCode, string, (string, string)[])> MapResponseAsync(HttpResponseMessage response)
    {
        var statusCode = response.StatusCode;
        var content = await response.Content.ReadAsStringAsync();
        var headers = GetHeaders(response);

        return (statusCode, content, headers);
    }

    /// <summary>
    /// Response and content headers are merged, and a header with several values yields one pair
    /// per value, so two Set-Cookie values give two ("Set-Cookie", value) entries.
    /// </summary>
    private static (string, string)[] GetHeaders(HttpResponseMessage response)
    {
        return
          [
            .. response.Headers
            .Concat(response.Content.Headers)
            .SelectMany(h => h.Value.Select(value => (h.Key, value))),
          ];
    }
}
