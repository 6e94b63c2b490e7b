/*
 * Checks the task runners by what they ask of their clients. The ECS runners are checked through
 * the desired counts and task records that the ECS client object exposes. The Lambda runner is
 * checked through a local ASP.NET Core app that answers the Lambda invoke path by echoing the
 * function name and the raw request body.
 */
using Amazon.ECS;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using SELDANOR.Framework.Service.Utils.Utils;

namespace SELDANOR.Framework.Service.Utils.Tests;

public class RunnerTests
{
    [Fact]
    public async Task EcsRunnersSetDesiredCountsAndStartAndStopOneTask()
    {
        var ecs = new AmazonECSClient();
        // Starting the managed runner sets the service's desired count to the given 3, and
        // stopping it sets the count back to 0.
        var managed = new EcsManagedTaskRunner(ecs, "cluster", "service", 3);
        await managed.StartAsync();
        Assert.Equal(3, ecs.DesiredCounts[("cluster", "service")]);
        await managed.StopAsync();
        Assert.Equal(0, ecs.DesiredCounts[("cluster", "service")]);

        var unmanaged = new EcsUnmanagedTaskRunner(ecs, "cluster", "job:1", "main", ["subnet-1"], ["sg-1"]);
        // The dictionary becomes a single container override for "main" carrying one environment
        // pair. StartAsync returns the task's ARN, which StopAsync then takes.
        var arn = await unmanaged.StartAsync(new Dictionary<string, string> { ["MODE"] = "backtest" });
        var task = ecs.Tasks[arn];
        var container = Assert.Single(task.Overrides.ContainerOverrides);
        Assert.Equal(("main", "MODE", "backtest"), (container.Name, container.Environment[0].Name, container.Environment[0].Value));
        await unmanaged.StopAsync(arn);
        Assert.Equal("STOPPED", task.LastStatus);
    }

    [Fact]
    public async Task LambdaRunnerPostsArgumentsUnderBodyAndReturnsTheResponseText()
    {
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the operating system choose a free port. function.Urls reports the bound
        // address once StartAsync has run.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        await using var function = builder.Build();
        function.MapPost("/2015-03-31/functions/{name}/invocations", async (string name, HttpRequest request) =>
            $"{name} got {await new StreamReader(request.Body).ReadToEndAsync()}");
        await function.StartAsync();
        // Set before the LambdaRunner is created, so its client sends the invocation to the local
        // app.
        Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_LAMBDA", function.Urls.First());

        var result = await new LambdaRunner(TimeSpan.FromSeconds(10)).RunAsync("pricer", new() { ["symbol"] = "AAPL" });

        // The arguments arrive wrapped in a "body" object, which the echo returns after the
        // function name.
        Assert.Equal("pricer got {\"body\":{\"symbol\":\"AAPL\"}}", result);
    }
}
