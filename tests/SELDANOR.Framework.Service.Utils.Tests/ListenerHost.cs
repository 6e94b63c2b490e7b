/*
 * Hosts a ListenerServiceBase in a child process so SIGTERM can stop it without touching the test
 * host. Main prints the embedded configuration value and builds the service with every argument
 * after the first. It then blocks until the service's StartAsync returns. The listener prints its
 * parameters and waits until StopAsync completes it. The test reads stdout until the listener has
 * started, sends SIGTERM repeatedly, then checks the exit code and the order of the printed lines.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Configuration;
using Mono.Unix.Native;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Listener.Interface;
using SELDANOR.Framework.Service.Interface;
using SELDANOR.Framework.Service.Utils.DI;
using SELDANOR.Framework.Service.Utils.Service;
using SELDANOR.Framework.Service.Utils.Utils;
using Unity;

namespace SELDANOR.Framework.Service.Utils.Tests;

/// <summary>
/// `dotnet SELDANOR.Framework.Service.Utils.Tests.dll listen a b` hosts a ListenerServiceBase in a process of its own,
/// so that the test can stop it with SIGTERM without touching the test host.
/// </summary>
public static class ListenerHost
{
    public static int Main(string[] args)
    {
        // A SIGTERM that comes before the service has registered its handler is ignored here; the test sends again.
        using var early = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => context.Cancel = true);
        // The first line checked by the test; it must come from the embedded configuration.
        Console.WriteLine($"embedded config: {LazyEmbeddedConfig.Configuration["Service:Name"]}");
        var container = new UnityContainer();
        // Blocks the main thread until the service has stopped, then the process exits with 0.
        new Service(container, container.GetLogger(10, 100, "log4net.config", 100), args[1..]).StartAsync().GetAwaiter().GetResult();
        Console.WriteLine("service ended");
        return 0;
    }

    private sealed class Service(IUnityContainer container, IRSLogger logger, string[] parameters)
        : ListenerServiceBase(container, new ConfigurationBuilder().Build(), logger, "listen-test", parameters)
    {
        public override IDependencyRegistration<IListener> Create(IUnityContainer container, string serviceTypeName) =>
            new Registration(serviceTypeName, _logger, container, _configuration);
    }

    private sealed class Registration(string name, IRSLogger logger, IUnityContainer container, IConfiguration config)
        : DependencyRegistrationBase<IListener>(name, logger, container, config)
    {
        public override IListener Register() => new Listener();
    }

    private sealed class Listener : IListener
    {
        /// <summary>
        /// Completed by StopAsync, which lets StartAsync return.
        /// </summary>
        private readonly TaskCompletionSource _stopped = new();

        public async Task StartAsync(params string[] parameters)
        {
            Console.WriteLine($"listening: {string.Join(",", parameters)}");
            await _stopped.Task;
        }

        public Task StopAsync()
        {
            Console.WriteLine("listener stopped");
            // TrySetResult, so a second stop does not throw.
            _stopped.TrySetResult();
            return Task.CompletedTask;
        }
    }
}

public class ListenerServiceTests
{
    [Fact]
    public async Task SigtermStopsTheListenerAndTheServiceReturns()
    {
        // Runs this test assembly as a program, with "listen" as the first argument.
        var info = new ProcessStartInfo("dotnet", [typeof(ListenerHost).Assembly.Location, "listen", "a", "b"])
        {
            RedirectStandardOutput = true, UseShellExecute = false
        };
        using var host = Process.Start(info)!;
        using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(1));
        var output = new List<string>();
        try
        {
            string? line;
            // Reads until the "listening" line, so the listener is running before any signal is
            // sent.
            while ((line = await host.StandardOutput.ReadLineAsync(timeout.Token)) != null && !line.StartsWith("listening"))
                output.Add(line);
            output.Add(line!);
            // Up to 50 signals 200 ms apart, about 10 s in all, until the host exits.
            for (var i = 0; i < 50 && !host.HasExited; i++)
            {
                Syscall.kill(host.Id, Signum.SIGTERM);
                host.WaitForExit(200);
            }
        }
        finally
        {
            // Kills the host if the signals did not end it, so no process is left behind.
            if (!host.HasExited)
                host.Kill();
        }
        // Collects the output printed after the "listening" line.
        output.AddRange((await host.StandardOutput.ReadToEndAsync()).Split('\n', StringSplitOptions.RemoveEmptyEntries));

        Assert.Equal(0, host.ExitCode);
        // The order shows the listener stopped before the service returned.
        Assert.Equal(["embedded config: from-appsettings", "listening: a,b", "listener stopped", "service ended"], output);
    }
}
