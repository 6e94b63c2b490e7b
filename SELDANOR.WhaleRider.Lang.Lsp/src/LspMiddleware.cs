/*
 * ASP.NET Core middleware that turns each WebSocket request reaching it into one LSP session and
 * passes every other request down the pipeline. The accepted socket is wrapped as a stream channel
 * and handed to the runtime, which runs until the session ends or the HTTP request is aborted.
 */
using System;
using System.Threading.Tasks;
using SELDANOR.Framework.Common.Types.Interfaces;
using Microsoft.AspNetCore.Http;

namespace SELDANOR.WhaleRider.Lang.Lsp
{
    public sealed class LspMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly IRSLogger _logger;
        private readonly ILspRuntime _runtime;

        public LspMiddleware(
            RequestDelegate next,
            IRSLogger logger,
            ILspRuntime runtime)
        { 

            _next = next ?? throw new ArgumentNullException(nameof(next));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _runtime = runtime ?? throw new ArgumentNullException(nameof(runtime));
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // Only WebSocket requests are LSP
            if (!context.WebSockets.IsWebSocketRequest)
            {
                await _next(context);
                return;
            }

            _logger.Log(RSLogLevel.Info, "Incoming WebSocket request for LSP...");

            // The socket is accepted before the try, so the finally block disposes it whether the
            // runtime returns or throws.
            var socket = await context.WebSockets.AcceptWebSocketAsync();

            try
            {
                _logger.Log(RSLogLevel.Info, "WebSocket accepted, launching LSP runtime");

                var channel = new WebSocketChannel(socket);

                // The request's abort token lets a dropped connection cancel the session.
                await _runtime.RunAsync(
                    channel,
                    context.RequestAborted
                );

                _logger.Log(RSLogLevel.Info, "LSP session closed.");
            }
            finally
            {
                socket?.Dispose();
            }
        }
    }
}
