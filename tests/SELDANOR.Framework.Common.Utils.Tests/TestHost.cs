/*
 * Helpers for the Common.Utils tests: a logger that keeps lines in memory, an HttpListener on a
 * free loopback port that answers through a handler, and a polling wait that fails the test on
 * timeout.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.Framework.Common.Utils.Tests;

/// <summary>Records what the code under test logs.</summary>
internal sealed class ListLogger : IRSLogger
{
    /// <summary>
    /// A concurrent queue, because retries log from background tasks. Lines look like "Error:
    /// message", which the retry test matches by prefix.
    /// </summary>
    public readonly ConcurrentQueue<string> Lines = new();
    public void Log(RSLogLevel level, string message, bool flush = false) => Lines.Enqueue($"{level}: {message}");
    public Task LogAsync(RSLogLevel level, string message, bool flush = false) { Log(level, message); return Task.CompletedTask; }
    public Task FlushAsync() => Task.CompletedTask;
}

/// <summary>An HttpListener on a free 127.0.0.1 port answering through the given handler.</summary>
internal sealed class LoopbackServer : IDisposable
{
    private readonly HttpListener _listener = new();
    public string Prefix { get; } = $"http://127.0.0.1:{FreePort()}/";

    /// <summary>
    /// The handler picks the status and the body. The loop adds X-Reply: yes to every response,
    /// which the HTTP test checks.
    /// </summary>
    public LoopbackServer(Func<HttpListenerRequest, Task<(int Status, byte[] Body)>> handle)
    {
        _listener.Prefixes.Add(Prefix);
        _listener.Start();
        _ = Task.Run(async () =>
        {
            // Requests are served one at a time: the next context is taken only after the previous
            // response is closed.
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                var (status, body) = await handle(context.Request);
                context.Response.StatusCode = status;
                context.Response.Headers["X-Reply"] = "yes";
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });
    }

    /// <summary>
    /// Binding to port 0 lets the OS choose a free port. The port is read and then released for the
    /// caller to bind.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose() => _listener.Close();
}

internal static class Wait
{
    public static async Task ForAsync(Func<bool> condition, int timeoutMs = 5000)
    {
        // Checks the condition every 20 ms until timeoutMs is used up. The final assert fails the
        // test if the condition still does not hold.
        for (var waited = 0; waited < timeoutMs && !condition(); waited += 20)
            await Task.Delay(20);
        Assert.True(condition());
    }
}
