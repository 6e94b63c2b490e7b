/*
 * Drives a language server from tests over any pair of streams. The constructor starts a
 * background loop that reads Content-Length frames, parses each body as JSON and queues it on an
 * unbounded channel. The public methods write framed JSON-RPC, then wait on that channel for the
 * first queued message that matches a predicate. Messages skipped while waiting are thrown away,
 * so each wait only sees what earlier waits left behind. Static helpers start the built server
 * with redirected stdio and pick a loopback port.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace SELDANOR.WhaleRider.Lang.Lsp.Tests;

/// <summary>
/// An LSP client speaking Content-Length-framed JSON-RPC over a pair of streams. Whatever the server writes
/// outside a frame is kept in <see cref="Stray"/>.
/// </summary>
public sealed class LspClient
{
    /// <summary>
    /// Limits each wait in NextAsync; when it runs out, the channel read throws
    /// OperationCanceledException.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
    private readonly Stream _input;
    private readonly Stream _output;
    private readonly Channel<JsonNode> _messages = Channel.CreateUnbounded<JsonNode>();
    /// <summary>
    /// Request ids start at 1 because Interlocked.Increment runs before the first send.
    /// </summary>
    private int _id;

    /// <summary>
    /// Gets any header text that comes before "Content-Length: ". It also gets whole headers that
    /// lack that text. A server that writes only clean frames leaves it empty.
    /// </summary>
    public StringBuilder Stray { get; } = new();

    /// <summary>Completes when the server's stream ends.</summary>
    public Task Ended { get; }

    public LspClient(Stream fromServer, Stream toServer)
    {
        _input = fromServer;
        _output = toServer;
        // The read loop starts at once, so frames are queued even before the first request is
        // sent.
        Ended = Task.Run(ReadLoopAsync);
    }

    public async Task NotifyAsync(string method, object? parameters)
        => await SendAsync(new JsonObject { ["jsonrpc"] = "2.0", ["method"] = method, ["params"] = ToNode(parameters) });

    public async Task<JsonNode?> RequestAsync(string method, object? parameters)
    {
        var id = Interlocked.Increment(ref _id);
        await SendAsync(new JsonObject { ["jsonrpc"] = "2.0", ["id"] = id, ["method"] = method, ["params"] = ToNode(parameters) });
        // The match also needs "method" to be absent, so a request from the server that happens to
        // reuse this id is skipped.
        var response = await NextAsync(m => (int?)m["id"] == id && m["method"] is null);
        Assert.Null(response["error"]);
        return response["result"];
    }

    public async Task InitializeAsync()
    {
        await RequestAsync("initialize", new
        {
            processId = (int?)null, rootUri = (string?)null,
            capabilities = new { textDocument = new { synchronization = new { }, completion = new { } } }
        });
        await NotifyAsync("initialized", new { });
    }

    /// <summary>didOpen (or a full didChange) and the diagnostics published for it.</summary>
    public async Task<JsonArray> PublishAsync(string uri, string text, int version = 1)
    {
        // Version 1 opens the document. Any other version sends the whole text as a single content
        // change to a document that is already open.
        if (version == 1)
            await NotifyAsync("textDocument/didOpen", new { textDocument = new { uri, languageId = "yaml", version, text } });
        else
            await NotifyAsync("textDocument/didChange", new { textDocument = new { uri, version }, contentChanges = new[] { new { text } } });
        return await DiagnosticsAsync(uri);
    }

    /// <summary>
    /// Notifications for other URIs are skipped and discarded, so they can no longer be waited for.
    /// </summary>
    public async Task<JsonArray> DiagnosticsAsync(string uri)
        => (await NextAsync(m => (string?)m["method"] == "textDocument/publishDiagnostics" && (string?)m["params"]!["uri"] == uri))["params"]!["diagnostics"]!.AsArray();

    public async Task<string[]> CompleteAsync(string uri, int line, int character)
    {
        var result = await RequestAsync("textDocument/completion", new { textDocument = new { uri }, position = new { line, character } });
        // Accepts both completion result shapes: a bare array of items, or an object that holds
        // them under "items".
        var items = result is JsonArray array ? array : result!["items"]!.AsArray();
        return items.Select(i => (string)i!["label"]!).ToArray();
    }

    public async Task ShutdownAsync()
    {
        // A successful shutdown answers with a null result. The "exit" notification that follows
        // gets no reply.
        Assert.Null(await RequestAsync("shutdown", null));
        await NotifyAsync("exit", null);
    }

    private async Task<JsonNode> NextAsync(Func<JsonNode, bool> match)
    {
        using var timeout = new CancellationTokenSource(Timeout);
        while (true)
        {
            var message = await _messages.Reader.ReadAsync(timeout.Token);
            if (match(message))
                return message;
        }
    }

    private async Task SendAsync(JsonObject message)
    {
        var body = Encoding.UTF8.GetBytes(message.ToJsonString());
        // The ASCII header and the UTF-8 body go out in one write, so Content-Length counts bytes,
        // not characters.
        await _output.WriteAsync(Encoding.ASCII.GetBytes($"Content-Length: {body.Length}\r\n\r\n").Concat(body).ToArray());
        await _output.FlushAsync();
    }

    private async Task ReadLoopAsync()
    {
        try
        {
            while (await ReadHeaderAsync() is { } header)
            {
                // Example: for the header "noise\r\nContent-Length: 42\r\n\r\n", Stray gets
                // "noise\r\n", and 42 is parsed as the body length from the text up to the next
                // CRLF.
                var at = header.IndexOf("Content-Length: ");
                Stray.Append(at < 0 ? header : header[..at]);
                if (at < 0)
                    continue;
                var body = new byte[int.Parse(header[(at + "Content-Length: ".Length)..].Split("\r\n")[0])];
                // If the stream ends before all the body bytes arrive, this throws. The catch
                // below then ends the loop.
                await _input.ReadExactlyAsync(body);
                _messages.Writer.TryWrite(JsonNode.Parse(body)!);
            }
        }
        catch (Exception) { }
        // Completing the writer makes any pending or later channel read fail with
        // ChannelClosedException, once the queue is empty, instead of waiting for the timeout.
        _messages.Writer.TryComplete();
    }

    /// <summary>The bytes up to and including a blank line ("\r\n\r\n"), or null at the end of the stream.</summary>
    private async Task<string?> ReadHeaderAsync()
    {
        var header = new StringBuilder();
        var one = new byte[1];
        // Reads one byte at a time, so the frame body that follows is left unread in the stream.
        while (!header.ToString().EndsWith("\r\n\r\n"))
        {
            if (await _input.ReadAsync(one) == 0)
                return null;
            // Each byte becomes one char, so the header is handled byte for byte rather than
            // decoded as UTF-8.
            header.Append((char)one[0]);
        }
        return header.ToString();
    }

    private static JsonNode? ToNode(object? value) => value is null ? null : System.Text.Json.JsonSerializer.SerializeToNode(value);

    /// <summary>
    /// The built program (`dotnet SELDANOR.WhaleRider.Lang.Lsp.dll`, beside the tests) with environment overrides.
    /// </summary>
    public static Process StartProgram(params (string Name, string Value)[] environment)
    {
        // Runs the server assembly copied next to the test binaries through the dotnet host.
        var info = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "SELDANOR.WhaleRider.Lang.Lsp.dll")])
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
        };
        // Overrides go into the child's environment only. A variable that is already set is
        // replaced.
        foreach (var (name, value) in environment)
            info.Environment[name] = value;
        return Process.Start(info)!;
    }

    public static int FreePort()
    {
        // Port 0 lets the OS pick a free loopback port. The listener is stopped right away so the
        // server can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
