/*
 * Tests the common utilities against real I/O. The log4net-configured logger writes to a file in
 * the test output directory. The HTTP helper adds a base URL, fixed query parameters, retries and
 * a request rate limit, and the GraphQL transport runs on top of it; both are checked against the
 * loopback server from TestHost, which echoes each request. The health-check endpoint is checked
 * with a plain HttpClient before and after it is stopped.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Common.Utils;

namespace SELDANOR.Framework.Common.Utils.Tests;

public class ServiceTests
{
    [Fact]
    public async Task LoggerWritesEnabledLevelsThroughTheLog4NetConfigFile()
    {
        // The test reads this file back directly, so it must be the file that the appender in
        // TestData/log4net.config writes to.
        var logFile = Path.Combine(AppContext.BaseDirectory, "rslogger-test.log");
        var logger = new RSLog4NetLogger(2, 200, "TestData/log4net.config", 50);
        // The assertion below shows Debug is filtered out by the configuration, so "hidden" never
        // reaches the file.
        logger.Log(RSLogLevel.Debug, "hidden");
        logger.Log(RSLogLevel.Info, "one");
        logger.Log(RSLogLevel.Warning, "two");
        // With flush: true the line is in the file when the call returns, so the file can be read
        // with no wait.
        await logger.LogAsync(RSLogLevel.ERROR, "three", flush: true);
        logger.Log(RSLogLevel.Critical, "four", flush: true);
        // The level names are mapped on the way out: Warning is written as WARN and Critical as
        // FATAL.
        Assert.Equal(["INFO one", "WARN two", "ERROR three", "FATAL four"], File.ReadAllLines(logFile));

        // Without flush the lead time writes it.
        logger.Log(RSLogLevel.Info, "five");
        // Polls every 20 ms for up to 5 s until the unflushed line has been written in the
        // background.
        await Wait.ForAsync(() => File.ReadAllLines(logFile).Length == 5);
        logger.Dispose();
    }

    [Fact]
    public async Task HttpUtilsAndGraphQLTransportTalkToALoopbackServer()
    {
        // Echoes the method, the path with query, the content type, the X-Test header and the body
        // as one space-separated line, so each assertion can see exactly what was sent.
        using var server = new LoopbackServer(async request =>
        {
            var body = await new StreamReader(request.InputStream).ReadToEndAsync();
            return request.Url!.AbsolutePath switch
            {
                "/api/busy" => (503, []),
                "/api/bytes" => (200, [1, 2, 3]),
                _ => (200, Encoding.UTF8.GetBytes($"{request.HttpMethod} {request.Url.PathAndQuery} {request.ContentType} {request.Headers["X-Test"]} {body}"))
            };
        });
        var logger = new ListLogger();
        // The base URL has no trailing slash, yet the echo shows /api/items, so HttpUtils inserts
        // the slash itself. The ("key", "k 1") pair is appended to every query, escaped as
        // key=k%201.
        using var http = new HttpUtils(logger, server.Prefix + "api", 5000, 100, 1, ("key", "k 1"));

        var (status, text, headers) = await http.HttpGetAsync("items?id=2", ("X-Test", "t"));
        // Example: "items?id=2" becomes /api/items?id=2&key=k%201. A GET has no content type and
        // an empty body, which gives the double space and the trailing space.
        Assert.Equal((HttpStatusCode.OK, "GET /api/items?id=2&key=k%201  t "), (status, text));
        Assert.Contains(("X-Reply", "yes"), headers);
        Assert.Equal("POST /api/items?key=k%201 application/json; charset=utf-8  {\"a\":1}", (await http.HttpPostAsync("items", "{\"a\":1}")).Item2);
        Assert.Equal([1, 2, 3], (await http.HttpGetBytesAsync("bytes")).Item2);

        // The echo shows the transport posts to /graphql/ at the host root, not under the "api"
        // base path. It sends the query and the variables as one JSON body and keeps the fixed key
        // parameter.
        var graphQL = await new GraphQLTransport(logger, http).ExecuteAsync("{ ping }", new { id = 1 }, ("X-Test", "g"));
        Assert.Equal((HttpStatusCode.OK, "POST /graphql/?key=k%201 application/json; charset=utf-8 g {\"query\":\"{ ping }\",\"variables\":{\"id\":1}}"), graphQL);

        // A 503 is retried (the first retry waits about 10 s, so only its start is awaited here);
        // without retries it comes back as it is.
        _ = http.HttpGetAsync("busy");
        // Only the log line of the first retry is awaited; the discarded task goes on retrying in
        // the background.
        await Wait.ForAsync(() => logger.Lines.Any(l => l.StartsWith("Error: HTTP retry #1") && l.EndsWith("due to ServiceUnavailable")));
        // With zero retries the 503 is returned as the status instead of being retried.
        using var noRetry = new HttpUtils(logger, server.Prefix + "api/", 5000, 100, 0);
        Assert.Equal(HttpStatusCode.ServiceUnavailable, (await noRetry.HttpGetAsync("busy")).Item1);
    }

    [Fact]
    public async Task HttpUtilsHoldsRequestsToTheRateLimit()
    {
        // Answers every request with 200 and an empty body, so only the timing matters.
        using var server = new LoopbackServer(_ => Task.FromResult((200, Array.Empty<byte>())));
        var watch = Stopwatch.StartNew();
        // With a rate of 2, the first two requests go at once, the third waits about 500 ms and
        // the fourth about 1000 ms. The 900 ms bound leaves slack for timer jitter.
        using var http = new HttpUtils(new ListLogger(), server.Prefix, 5000, 2, 0);
        for (var i = 0; i < 4; i++)
            await http.HttpGetAsync("");
        // Two tokens at start, then one every 500 ms.
        Assert.True(watch.ElapsedMilliseconds >= 900, $"{watch.ElapsedMilliseconds} ms");
    }

    [Fact]
    public async Task HealthCheckAnswersOkUntilStopped()
    {
        // The port is picked before the service binds it, so the test knows the URL in advance.
        var prefix = $"http://127.0.0.1:{LoopbackServer.FreePort()}/health/";
        var service = new HealthCheckService(new ListLogger(), prefix);
        await service.StartAsync();
        using var client = new HttpClient();
        var response = await client.GetAsync(prefix + "any");
        Assert.Equal((HttpStatusCode.OK, "OK"), (response.StatusCode, await response.Content.ReadAsStringAsync()));

        await service.StopAsync();
        // Once stopped, nothing listens on the port, so the connection fails and HttpClient throws
        // instead of returning a status.
        await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync(prefix));
    }
}
