/*
 * Starts and stops one-off Fargate tasks on an ECS cluster, using a cluster, task definition,
 * container name and network settings fixed at construction. StartAsync builds a request for one
 * task in the configured subnets and security groups. It can add environment variables to the
 * named container, and it returns the task ARN. StopAsync takes that ARN and stops the task on the
 * same cluster.
 */
using Amazon.ECS;
using Amazon.ECS.Model;
using SELDANOR.Framework.Service.Interface;

namespace SELDANOR.Framework.Service.Utils.Utils
{
    public class EcsUnmanagedTaskRunner : IUnmanagedTaskRunner
    {
        private readonly IAmazonECS _amazonECSClient;
        private readonly string _cluster;
        private readonly string _taskDefinition;
        private readonly string _containerName;
        private readonly string[] _subnets;
        private readonly string[] _securityGroups;

        /// <summary>
        /// Arguments are stored as given and not checked; a null subnets or security-groups array
        /// surfaces only when StartAsync calls ToList on it.
        /// </summary>
        public EcsUnmanagedTaskRunner(
            Amazon.ECS.IAmazonECS amazonECS,
            string cluster,
            string taskDefinition,
            string containerName,
            string[] subnets,
            string[] securityGroups)
        {
            _amazonECSClient = amazonECS;
            _cluster = cluster;
            _taskDefinition = taskDefinition;
            _containerName = containerName;
            _subnets = subnets;
            _securityGroups = securityGroups;
        }

        /// <summary>
        /// Launches one Fargate task and returns its ARN, which StopAsync needs later.
        /// </summary>
        public async Task<string> StartAsync(IDictionary<string, string> environment)
        {
            // Fargate tasks use awsvpc networking, so the request carries the subnets and security
            // groups here rather than relying on the task definition.
            var request = new RunTaskRequest
            {
                Cluster = _cluster,
                TaskDefinition = _taskDefinition,
                LaunchType = LaunchType.FARGATE,
                Count = 1,
                NetworkConfiguration = new NetworkConfiguration
                {
                    AwsvpcConfiguration = new AwsVpcConfiguration
                    {
                        Subnets = _subnets.ToList(),
                        SecurityGroups = _securityGroups.ToList()
                    }
                }
            };
            // Overrides are only sent when there are variables; the named container must exist in
            // the task definition.
            if (environment is not null && environment.Any())
            {
                request.Overrides = new TaskOverride
                {
                    ContainerOverrides = new List<ContainerOverride>
                    {
                        new ContainerOverride
                        {
                            // Each dictionary entry becomes one name/value pair; for example,
                            // {"MODE":"full"} gives Name MODE, Value full, set on this container
                            // only.
                            Name = _containerName,
                            Environment = environment.Select(x=>new Amazon.ECS.Model.KeyValuePair
                            {
                                Name = x.Key,
                                Value = x.Value
                            }).ToList()
                        }
                    }
                };
            }

            var response = await _amazonECSClient.RunTaskAsync(request);
            // First throws if no task was placed; such failures come back in the response, not as
            // exceptions.
            return response.Tasks.First().TaskArn;
        }

        public async Task StopAsync(string taskArn)
        {
            // Both calls use the same cluster from this instance, so an ARN returned by StartAsync
            // is stopped in the cluster it was started in.
            var stopRequest = new StopTaskRequest
            {
                Cluster = _cluster,
                Task = taskArn
            };
            await _amazonECSClient.StopTaskAsync(stopRequest);
        }
    }
}
