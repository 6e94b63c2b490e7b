/*
 * Hosts LSP over WebSockets: an extension maps a path to the LSP middleware, and the listener
 * builds a Kestrel host that serves that path on a given port. StartAsync starts an optional
 * health check, starts the host, then waits until the host shuts down or StopAsync cancels.
 * StopAsync stops the health check, cancels that wait, and stops and disposes the host.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Listener.Interface;

namespace SELDANOR.WhaleRider.Lang.Lsp
{
    public static class LspWebSocketExtensions
    {
        public static IApplicationBuilder UseLsp(
            this IApplicationBuilder app,
            string path)
        {
            // Map branches on the path prefix, so only requests under that path reach the
            // middleware and all others skip it.
            return app.Map(path, mapped =>
            {
                mapped.UseMiddleware<LspMiddleware>();
            });
        }
    }



    public sealed class LspWebSocketListener : IListener
    {
        private readonly IRSLogger _logger;
        private readonly IHealthCheckService _healthCheckService;
        private readonly ILspRuntime _lspRuntime;
        private readonly int _port;
        private readonly string _path;
        private IHost? _host;
        private readonly CancellationTokenSource _cts = new();

        public LspWebSocketListener(
            IRSLogger logger,
            IHealthCheckService healthCheckService,
            ILspRuntime lspRuntime,
            int port,
            string path)
        {
            _logger = logger;
            _healthCheckService = healthCheckService;
            _lspRuntime = lspRuntime;
            _port = port;
            _path = path;
        }
        public async Task StartAsync(params string[] parameters)
        {
            if(_healthCheckService!=null)
                await _healthCheckService.StartAsync();

            _logger.Log(RSLogLevel.Info, $"Starting WhaleRider LSP WebSocket Listener on ws://0.0.0.0:{_port}{_path}");

            _host = Host.CreateDefaultBuilder()
                .ConfigureWebHostDefaults(web =>
                {
                    web.UseKestrel(kestrel =>
                    {
                        kestrel.ListenAnyIP(_port);
                    });

                    web.ConfigureServices(services =>
                    {
                        // The middleware takes its logger and runtime from this container, so both
                        // must be registered here.
                        services.AddSingleton(_logger);
                        services.AddSingleton(_lspRuntime);
                    });

                    web.Configure(app =>
                    {
                        // WebSocket support must be added before the LSP branch, or the middleware
                        // would see no WebSocket requests.
                        app.UseWebSockets();

                        // SINGLE ENDPOINT: path -> LSP WebSocket
                        app.UseLsp(_path);
                    });
                })
                .Build();

            await _host.StartAsync();


            _logger.Log(RSLogLevel.Info,"WhaleRider LSP WebSocket Listener started successfully.");
            await _logger.FlushAsync();
            try
            {
                // Returns when the host shuts down or the token is cancelled; cancellation throws
                // OperationCanceledException, which is caught and logged as a stop.
                await _host.WaitForShutdownAsync(_cts.Token);
            }
            catch (OperationCanceledException) { _logger.Log(RSLogLevel.Info, $"WhaleRider LSP WebSocket Listener stopped"); }
        }

        public async Task StopAsync()
        {
            _logger.Log(RSLogLevel.Info,"Stopping WhaleRider LSP WebSocket Listener...");

            if (_healthCheckService != null)
                await _healthCheckService.StopAsync();

            _cts.Cancel();

            // _host stays null until StartAsync builds it, so stopping before a start only stops
            // the health check and cancels the token.
            if (_host != null)
            {
                await _host.StopAsync();
                _host.Dispose();
            }

            _logger.Log(RSLogLevel.Info,"WhaleRider LSP WebSocket Listener stopped.");
        }
    }
}
