// Stand-in for the AWSSDK.Lambda package (not served by the registry): the Lambda Invoke call that
// SELDANOR.Framework.Service.Utils' LambdaRunner makes, posted over HTTP to the endpoint in AWS_ENDPOINT_URL_LAMBDA.
using Amazon.Lambda.Model;

namespace Amazon.Lambda
{
    public class AmazonLambdaConfig
    {
        public TimeSpan? Timeout { get; set; }
        public int MaxErrorRetry { get; set; }
    }

    public class AmazonLambdaClient
    {
        private readonly HttpClient _httpClient;
        private readonly AmazonLambdaConfig _config;

        public AmazonLambdaClient() : this(new AmazonLambdaConfig())
        {
        }

        public AmazonLambdaClient(AmazonLambdaConfig config)
        {
            _config = config;
            // Unlike the real client, which resolves a regional endpoint and signs its requests,
            // this stub throws when AWS_ENDPOINT_URL_LAMBDA is unset and posts unsigned requests.
            var endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_LAMBDA")
                ?? throw new InvalidOperationException("AWS_ENDPOINT_URL_LAMBDA is not set");
            _httpClient = new HttpClient { BaseAddress = new Uri(endpoint) };
            if (config.Timeout is { } timeout)
                _httpClient.Timeout = timeout;
        }

        /// <summary>
        /// Invokes the function synchronously; a server error is retried MaxErrorRetry times.
        /// </summary>
        public async Task<InvokeResponse> InvokeAsync(InvokeRequest request, CancellationToken cancellationToken = default)
        {
            for (int attempt = 0; ; attempt++)
            {
                using var content = new StringContent(request.Payload ?? string.Empty);
                using var response = await _httpClient.PostAsync(
                    $"2015-03-31/functions/{Uri.EscapeDataString(request.FunctionName)}/invocations", content, cancellationToken);
                if ((int)response.StatusCode >= 500 && attempt < _config.MaxErrorRetry)
                    continue;
                // Errors surface here as HttpRequestException, not as the SDK's
                // AmazonLambdaException types.
                response.EnsureSuccessStatusCode();
                return new InvokeResponse
                {
                    StatusCode = (int)response.StatusCode,
                    Payload = new MemoryStream(await response.Content.ReadAsByteArrayAsync(cancellationToken))
                };
            }
        }
    }
}

namespace Amazon.Lambda.Model
{
    public class InvokeRequest
    {
        public string FunctionName { get; set; }
        public string Payload { get; set; }
    }

    public class InvokeResponse
    {
        public int StatusCode { get; set; }
        public MemoryStream Payload { get; set; }
    }
}
