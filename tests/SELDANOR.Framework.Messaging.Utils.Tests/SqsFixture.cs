/*
 * Starts moto_server through python3 on a free loopback port and waits until the port accepts TCP
 * connections. It then builds an SQS client with dummy credentials for that endpoint. The "sqs"
 * collection shares one instance across test classes, and xUnit does not run tests of one
 * collection in parallel. Dispose kills the server.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Amazon.Runtime;
using Amazon.SQS;
using Amazon.SQS.Model;
using SELDANOR.Framework.Common.Utils;

namespace SELDANOR.Framework.Messaging.Utils.Tests;

/// <summary>
/// A local SQS: moto_server on 127.0.0.1 at a free port, started once for all tests and stopped at the end.
/// </summary>
public sealed class SqsFixture : IDisposable
{
    private readonly Process _moto;
    public AmazonSQSClient Client { get; }
    public RSLog4NetLogger Logger { get; } = new(100, 200, "log4net.config", 1000);

    public SqsFixture()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        // Needs python3 with the moto package on the path.
        _moto = Process.Start(new ProcessStartInfo("python3", $"-m moto.server -H 127.0.0.1 -p {port}")
        {
            RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
        })!;
        // Output is redirected and drained into empty handlers so a full pipe cannot block the
        // child process.
        _moto.OutputDataReceived += (_, _) => { };
        _moto.ErrorDataReceived += (_, _) => { };
        _moto.BeginOutputReadLine();
        _moto.BeginErrorReadLine();

        // Tries to connect every 100 ms. Once the 30 s deadline passes or moto has exited, the
        // filter lets the SocketException escape, which fails the fixture.
        for (var deadline = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(100))
        {
            try { using var tcp = new TcpClient("127.0.0.1", port); break; }
            catch (SocketException) when (DateTime.UtcNow < deadline && !_moto.HasExited) { }
        }

        // Credentials are dummies; the region is fixed so requests can be signed.
        Client = new AmazonSQSClient(new BasicAWSCredentials("test", "test"),
            new AmazonSQSConfig { ServiceURL = $"http://127.0.0.1:{port}", AuthenticationRegion = "us-east-1" });
    }

    /// <summary>
    /// SQS requires FIFO queue names to end in .fifo.
    /// </summary>
    public async Task<string> CreateFifoQueueAsync(string name) =>
        (await Client.CreateQueueAsync(new CreateQueueRequest($"{name}.fifo")
        {
            Attributes = new Dictionary<string, string> { ["FifoQueue"] = "true" }
        })).QueueUrl;

    /// <summary>Receives (and deletes) until count messages came or the wait ran out.</summary>
    public async Task<List<Message>> ReceiveAsync(string queueUrl, int count, int waitSeconds = 5)
    {
        var received = new List<Message>();
        // Each receive waits up to 1 s and takes up to 10 messages, so the result may hold more
        // than count.
        for (var deadline = DateTime.UtcNow.AddSeconds(waitSeconds); received.Count < count && DateTime.UtcNow < deadline;)
        {
            var response = await Client.ReceiveMessageAsync(new ReceiveMessageRequest(queueUrl)
            {
                MaxNumberOfMessages = 10, WaitTimeSeconds = 1, MessageSystemAttributeNames = ["All"]
            });
            // Messages can be null when nothing arrived.
            foreach (var message in response.Messages ?? [])
            {
                received.Add(message);
                // Each message is deleted as soon as it is received, so later calls do not see it
                // again.
                await Client.DeleteMessageAsync(queueUrl, message.ReceiptHandle);
            }
        }
        return received;
    }

    public void Dispose()
    {
        Client.Dispose();
        // Kills the whole tree in case the server spawned child processes.
        _moto.Kill(entireProcessTree: true);
        _moto.WaitForExit();
    }
}

/// <summary>
/// Binds the "sqs" collection name to SqsFixture.
/// </summary>
[CollectionDefinition("sqs")]
public class SqsCollection : ICollectionFixture<SqsFixture>;
