using System.Net;
using System.Net.WebSockets;
using Mono.Unix.Native;
using Nerdbank.Streams;

namespace SELDANOR.WhaleRider.Lang.Lsp.Tests;

/// <summary>
/// The language server as users start it: the built program with its shipped appsettings.json and log4net.config,
/// spoken to over its stdin/stdout, or over WebSockets when the environment picks that transport.
/// </summary>
public class LspProgramTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
    private const string RiskPolicy = "file:///work/a.risk-policy.yaml";

    /// <summary>Runs the exchange; a program still running after it (e.g. on a failed assert) is killed.</summary>
    private static async Task WithProgramAsync(System.Diagnostics.Process program, Func<Task> run)
    {
        try
        {
            await run();
        }
        finally
        {
            if (!program.HasExited)
                program.Kill();
        }
    }

    // Diagnostics over stdio; nothing but LSP frames on stdout, the log in the file log4net.config names.
    [Fact]
    public async Task StdioPublishesDiagnosticsAndEndsAfterShutdownAndExit()
    {
        using var program = LspClient.StartProgram();
        var client = new LspClient(program.StandardOutput.BaseStream, program.StandardInput.BaseStream);
        await WithProgramAsync(program, async () =>
        {
            await client.InitializeAsync();

            var unknownKey = Assert.Single(await client.PublishAsync(RiskPolicy, "NAME: rp1\nFOO: 1\n"));
            Assert.Equal("UNKNOWN_KEY", (string?)unknownKey!["code"]);
            Assert.Equal("""{"start":{"line":1,"character":0},"end":{"line":1,"character":3}}""", unknownKey["range"]!.ToJsonString());
            Assert.Empty(await client.PublishAsync(RiskPolicy, "NAME: rp1\n", version: 2));
            Assert.NotEmpty(await client.PublishAsync(RiskPolicy, "FOO: 1\n", version: 3));
            await client.NotifyAsync("textDocument/didClose", new { textDocument = new { uri = RiskPolicy } });
            Assert.Empty(await client.DiagnosticsAsync(RiskPolicy));

            // Every kind is known by its suffix, in any case; a .yaml with no known suffix gets an empty list.
            foreach (var name in new[] { "b.Trade-Plan.yaml", "c.strategy.yml", "d.simulation.yaml", "e.broker-execution.yaml" })
                Assert.NotEmpty(await client.PublishAsync($"file:///work/{name}", "FOO: 1\n"));
            Assert.Empty(await client.PublishAsync("file:///work/x.yaml", "FOO: 1\n"));

            await client.ShutdownAsync();
            await program.WaitForExitAsync().WaitAsync(Timeout);
            await client.Ended.WaitAsync(Timeout);
        });

        Assert.Equal(0, program.ExitCode);
        Assert.Equal("", client.Stray.ToString());
        var log = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "logs", $"whalerider-lsp-{program.Id}.log"));
        Assert.Contains("INFO  Starting WhaleRider LSP Stdio Listener", log);
        Assert.Contains("INFO  Web listener service Stopped", log);
    }

    // Each document is opened as a new trade plan and completed at the end of the given line; SIGTERM stops it.
    [Fact]
    public async Task CompletionOffersMissingKeysValuesAndExpressionTokens()
    {
        var plan = File.ReadAllText("sample.trade-plan.yaml").Replace("\r\n", "\n");
        var signal = plan[..plan.IndexOf("  - NAME: up")] + "  - NAME: up\n    IS: \n";
        using var program = LspClient.StartProgram();
        var client = new LspClient(program.StandardOutput.BaseStream, program.StandardInput.BaseStream);
        var documents = 0;
        async Task<string[]> At(string text, string line)
        {
            var uri = $"file:///work/plan{++documents}.trade-plan.yaml";
            await client.PublishAsync(uri, text);
            return await client.CompleteAsync(uri, text.Split('\n').ToList().IndexOf(line), line.Length);
        }

        await WithProgramAsync(program, async () =>
        {
            await client.InitializeAsync();
            Assert.Equal(["SIDE", "RISK", "UNIVERSE", "INDICATORS", "SIGNALS", "CRITERIA"], await At("NAME: tp1\n", ""));
            Assert.Contains("STEPS", await At("INDICATORS:\n  - NAME: x\n    \n", "    "));
            Assert.Equal(["LONG", "SHORT"], await At("NAME: tp1\nSIDE: \n", "SIDE: "));
            Assert.Equal(["true", "false"], await At(plan.Replace("    - AAPL\n", "    - AAPL\n  IS_FUND: \n"), "  IS_FUND: "));
            Assert.Equal(["(", "close_px"], await At(signal, "    IS: "));
            Assert.Contains(">", await At(signal.Replace("IS: \n", "IS: close_px \n"), "    IS: close_px "));
            Assert.Equal(["(", "up"], await At(plan.Replace("    IF: up", "    IF: "), "    IF: "));

            // SIGTERM ends a stdio session too.
            Syscall.kill(program.Id, Signum.SIGTERM);
            await program.WaitForExitAsync().WaitAsync(Timeout);
        });
        Assert.Equal(0, program.ExitCode);
    }

    // A server session per socket at the configured port and path, the health check answering, SIGTERM ending it.
    [Fact]
    public async Task WebSocketServesASessionPerSocketWithTheHealthCheckUntilSigterm()
    {
        int port = LspClient.FreePort(), healthPort = LspClient.FreePort();
        var health = $"http://127.0.0.1:{healthPort}/health/";
        using var program = LspClient.StartProgram(("Lsp__Transport", "websocket"), ("Lsp__Port", $"{port}"),
                                                   ("Lsp__Path", "/lsp"), ("Lsp__HealthCheckEndpoint", health));
        _ = program.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        using var http = new HttpClient();

        await WithProgramAsync(program, async () =>
        {
            Assert.Equal(HttpStatusCode.OK, await RetryAsync(async () => (await http.GetAsync(health)).StatusCode));
            var first = await RetryAsync(() => ConnectAsync(port));
            var second = await RetryAsync(() => ConnectAsync(port));

            // Each socket initializes a session of its own.
            await first.InitializeAsync();
            await second.InitializeAsync();
            Assert.Equal("UNKNOWN_KEY", (string?)Assert.Single(await first.PublishAsync(RiskPolicy, "NAME: rp1\nFOO: 1\n"))!["code"]);
            await second.PublishAsync("file:///work/ws.trade-plan.yaml", "NAME: tp1\n");
            Assert.Contains("INDICATORS", await second.CompleteAsync("file:///work/ws.trade-plan.yaml", 1, 0));
            await first.ShutdownAsync();
            await second.ShutdownAsync();

            Syscall.kill(program.Id, Signum.SIGTERM);
            await program.WaitForExitAsync().WaitAsync(Timeout);
        });
        Assert.Equal(0, program.ExitCode);
    }

    private static async Task<LspClient> ConnectAsync(int port)
    {
        var socket = new ClientWebSocket();
        await socket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/lsp"), CancellationToken.None);
        var stream = socket.AsStream();
        return new LspClient(stream, stream);
    }

    /// <summary>Retries while the program is still starting (connection refused).</summary>
    private static async Task<T> RetryAsync<T>(Func<Task<T>> attempt)
    {
        var until = DateTime.UtcNow + Timeout;
        while (true)
        {
            try
            {
                return await attempt();
            }
            catch (Exception e) when (e is HttpRequestException or WebSocketException && DateTime.UtcNow < until)
            {
                await Task.Delay(100);
            }
        }
    }
}
