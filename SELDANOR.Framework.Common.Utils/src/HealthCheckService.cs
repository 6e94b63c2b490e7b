/*
 * Serves a minimal HTTP health endpoint. The constructor registers one listener prefix, and
 * StartAsync opens the listener and runs the listen loop on a background task with a cancellation
 * token. StopAsync cancels the token, stops the listener and waits for that task. Each request
 * handled here gets status 200 and the body "OK".
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using System.Net;
using System.Text;

namespace SELDANOR.Framework.Common.Utils;

public partial class HealthCheckService : IHealthCheckService
{
    private readonly HttpListener _listener;
    private CancellationTokenSource? _cancellationTokenSource;
    private Task? _listenerTask;

    private readonly IRSLogger _logger;

    private readonly int _waitForRequestInSeconds = 180;

    public HealthCheckService(IRSLogger logger, string endpoint)
    {
        _logger = logger;
        _logger.Log(Types.Interfaces.RSLogLevel.Info, $"Create healthcheck listener on {endpoint}", false);
        _listener = new HttpListener();
        _listener.Prefixes.Add(endpoint);
    }

    /// <summary>
    /// Starts the health check HTTP listener.
    /// </summary>
    public async Task StartAsync()
    {
        _cancellationTokenSource = new CancellationTokenSource();
        _listener.Start();
        await _logger.LogAsync(Types.Interfaces.RSLogLevel.Debug, "Start healthcheck listener", false);
        _listenerTask = Task.Run(async () => await ListenLoopAsync(_cancellationTokenSource.Token));
    }

    /// <summary>
    /// Stops the health check HTTP listener gracefully.
    /// </summary>
    public async Task StopAsync()
    {
        _cancellationTokenSource?.Cancel();
        _listener?.Stop();
        if (_listenerTask != null)
        {
            // Any exception the loop ends with is swallowed, so stopping does not fail because of
            // the shutdown itself.
            try { await _listenerTask; }
            catch { }
        }
    }

    /// <summary>
    /// Processes an incoming health check request and sends a response.
    /// </summary>
    private async Task ProcessRequestAsync(HttpListenerContext context)
    {
        try
        {
            var response = context.Response;
            response.StatusCode = (int)HttpStatusCode.OK;

            byte[] buffer = Encoding.UTF8.GetBytes("OK");
            // The length is set before writing so the two-byte reply goes out with a
            // Content-Length instead of chunked, and closing the stream completes the response.
            response.ContentLength64 = buffer.Length;
            await response.OutputStream.WriteAsync(buffer, 0, buffer.Length);
            response.OutputStream.Close();
        }
        catch (Exception ex)
        {
            // Write failures are only logged, so a broken client connection does not escape
            // request handling.
            await _logger.LogAsync(Types.Interfaces.RSLogLevel.Error, $"Error writing health response: {ex.Message}", false);
        }
    }
}
