using System.Net;

namespace SELDANOR.Framework.Common.Utils;

public partial class HealthCheckService
{
    /// <summary>
    /// Answers requests one at a time until cancelled; a quiet spell of _waitForRequestInSeconds is
    /// logged and the wait goes on.
    /// </summary>
    private async Task ListenLoopAsync(CancellationToken cancellationToken)
    {
        Task<HttpListenerContext>? pending = null;
        while (!cancellationToken.IsCancellationRequested)
        {
            pending ??= _listener.GetContextAsync();
            var done = await Task.WhenAny(pending, Task.Delay(TimeSpan.FromSeconds(_waitForRequestInSeconds), cancellationToken));
            if (done != pending)
            {
                await _logger.LogAsync(Types.Interfaces.RSLogLevel.Debug, $"No healthcheck request for {_waitForRequestInSeconds}s", false);
                continue;
            }

            var context = await pending;
            pending = null;
            await ProcessRequestAsync(context);
        }
    }
}
