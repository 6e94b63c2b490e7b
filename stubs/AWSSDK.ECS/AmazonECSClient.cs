// Stand-in for the AWSSDK.ECS package (not served by the registry). ECS runs containers on other
// machines and is not rebuilt: this in-memory client only keeps each service's desired count and the
// tasks started and stopped, so that SELDANOR.Framework.Service.Utils' task runners can run. The task type is EcsTask, so
// that `Task` in the runners stays System.Threading.Tasks.Task.
using System.Collections.Concurrent;
using Amazon.ECS.Model;

namespace Amazon.ECS
{
    public interface IAmazonECS
    {
        Task<UpdateServiceResponse> UpdateServiceAsync(UpdateServiceRequest request, CancellationToken cancellationToken = default);
        Task<RunTaskResponse> RunTaskAsync(RunTaskRequest request, CancellationToken cancellationToken = default);
        Task<StopTaskResponse> StopTaskAsync(StopTaskRequest request, CancellationToken cancellationToken = default);
    }

    public sealed class LaunchType
    {
        public static readonly LaunchType FARGATE = new("FARGATE");

        private LaunchType(string value) => Value = value;

        public string Value { get; }

        public override string ToString() => Value;
    }

    public class AmazonECSClient : IAmazonECS
    {
        public ConcurrentDictionary<(string Cluster, string Service), int> DesiredCounts { get; } = new();
        public ConcurrentDictionary<string, EcsTask> Tasks { get; } = new();

        /// <summary>
        /// Records the desired count for any cluster and service pair and starts nothing, unlike
        /// ECS, which rejects an unknown service and launches tasks to match the count.
        /// </summary>
        public Task<UpdateServiceResponse> UpdateServiceAsync(UpdateServiceRequest request, CancellationToken cancellationToken = default)
        {
            DesiredCounts[(request.Cluster, request.Service)] = request.DesiredCount;
            return Task.FromResult(new UpdateServiceResponse());
        }

        /// <summary>
        /// Ignores the launch type and network settings and marks each task RUNNING at once, while
        /// ECS first reports new tasks as provisioning or pending.
        /// </summary>
        public Task<RunTaskResponse> RunTaskAsync(RunTaskRequest request, CancellationToken cancellationToken = default)
        {
            var tasks = Enumerable.Range(0, Math.Max(request.Count, 1)).Select(_ => new EcsTask
            {
                TaskArn = $"arn:aws:ecs:local:000000000000:task/{request.Cluster}/{Guid.NewGuid():N}",
                ClusterArn = request.Cluster,
                TaskDefinitionArn = request.TaskDefinition,
                Overrides = request.Overrides,
                LastStatus = "RUNNING"
            }).ToList();
            foreach (var task in tasks)
                Tasks[task.TaskArn] = task;
            return Task.FromResult(new RunTaskResponse { Tasks = tasks });
        }

        /// <summary>
        /// Marks the task STOPPED at once and returns an empty response, whereas ECS stops a task
        /// over time and returns that task in its response.
        /// </summary>
        public Task<StopTaskResponse> StopTaskAsync(StopTaskRequest request, CancellationToken cancellationToken = default)
        {
            if (!Tasks.TryGetValue(request.Task, out var task) || task.ClusterArn != request.Cluster)
                throw new InvalidOperationException($"The referenced task was not found. Task={request.Task}");
            task.LastStatus = "STOPPED";
            return Task.FromResult(new StopTaskResponse());
        }
    }
}

namespace Amazon.ECS.Model
{
    public class UpdateServiceRequest
    {
        public string Cluster { get; set; }
        public string Service { get; set; }
        public int DesiredCount { get; set; }
    }

    public class UpdateServiceResponse
    {
    }

    public class RunTaskRequest
    {
        public string Cluster { get; set; }
        public string TaskDefinition { get; set; }
        public LaunchType LaunchType { get; set; }
        public int Count { get; set; }
        public NetworkConfiguration NetworkConfiguration { get; set; }
        public TaskOverride Overrides { get; set; }
    }

    public class RunTaskResponse
    {
        public List<EcsTask> Tasks { get; set; } = new();
    }

    public class StopTaskRequest
    {
        public string Cluster { get; set; }
        public string Task { get; set; }
    }

    public class StopTaskResponse
    {
    }

    public class NetworkConfiguration
    {
        public AwsVpcConfiguration AwsvpcConfiguration { get; set; }
    }

    public class AwsVpcConfiguration
    {
        public List<string> Subnets { get; set; }
        public List<string> SecurityGroups { get; set; }
    }

    public class TaskOverride
    {
        public List<ContainerOverride> ContainerOverrides { get; set; }
    }

    public class ContainerOverride
    {
        public string Name { get; set; }
        public List<KeyValuePair> Environment { get; set; }
    }

    public class KeyValuePair
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class EcsTask
    {
        public string TaskArn { get; set; }
        public string ClusterArn { get; set; }
        public string TaskDefinitionArn { get; set; }
        public TaskOverride Overrides { get; set; }
        public string LastStatus { get; set; }
    }
}
