/*
 * Runs a single LSP session over the process's standard input and output, which ends when the
 * runtime returns or when StopAsync cancels the shared token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SELDANOR.Framework.Listener.Interface;
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.WhaleRider.Lang.Lsp
{
    public sealed class LspStdioListener : IListener
    {
        private readonly IRSLogger _logger;
        private readonly CancellationTokenSource _cts = new();
        private readonly ILspRuntime _lspRuntime;


        public LspStdioListener(IRSLogger logger, ILspRuntime lspRuntime)
        {
            _logger = logger;
            _lspRuntime = lspRuntime;
        }

        public async Task StartAsync(params string[] parameters)
        {
            _logger.Log(RSLogLevel.Info, $"Starting WhaleRider LSP Stdio Listener");

            var channel = new StdioChannel();

            try
            {
                // Cancellation from StopAsync surfaces here as OperationCanceledException and is
                // logged as a stop. Any other exception leaves the method before the log flush.
                await _lspRuntime.RunAsync(channel, _cts.Token);
            }
            catch (OperationCanceledException)
            {
                _logger.Log(RSLogLevel.Info, $"WhaleRider LSP Stdio Listener stopped");
            }
            await _logger.FlushAsync();
        }

        /// <summary>
        /// Cancels the session, as on SIGTERM/SIGINT; otherwise it ends when the editor sends exit.
        /// </summary>
        public async Task StopAsync()
        {
            _logger.Log(RSLogLevel.Info, $"Stopping WhaleRider LSP Stdio Listener...");
            // This only signals the token, and StartAsync finishes on its own afterwards, so the
            // stopped message below can be logged before the session has ended.
            _cts.Cancel();

            _logger.Log(RSLogLevel.Info, $"WhaleRider LSP Stdio Listener stopped.");
        }
    }
}
