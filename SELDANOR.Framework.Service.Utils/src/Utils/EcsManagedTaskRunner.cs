/*
 * Starts and stops one ECS service by setting its desired task count. StartAsync requests the
 * count given at construction and StopAsync requests zero, each through a single UpdateService
 * call against the same cluster and service.
 */
using Amazon.ECS;
using Amazon.ECS.Model;
using SELDANOR.Framework.Service.Interface;

namespace SELDANOR.Framework.Service.Utils.Utils
{
    public class EcsManagedTaskRunner : IManagedTaskRunner
    {
        private readonly IAmazonECS _amazonECSClient;
        private readonly string _cluster;
        private readonly string _service;
        private readonly int _desiredTasksCount;

        public EcsManagedTaskRunner(
            IAmazonECS amazonECS,
            string cluster,
            string service,
            int desiredTasksCount)
        {
            _amazonECSClient = amazonECS;
            _cluster = cluster;
            _service = service;
            _desiredTasksCount = desiredTasksCount;
        }

        public async Task StartAsync()
        {
            var request = new UpdateServiceRequest
            {
                Cluster = _cluster,
                Service = _service,
                DesiredCount = _desiredTasksCount
            };
            // The call only changes the desired count; ECS then starts or stops tasks on its own
            // after the request returns, so completion here does not mean tasks are already
            // running or stopped.
            await _amazonECSClient.UpdateServiceAsync(request);
        }

        public async Task StopAsync()
        {
            var request = new UpdateServiceRequest
            {
                Cluster = _cluster,
                Service = _service,
                DesiredCount = 0
            };
            await _amazonECSClient.UpdateServiceAsync(request);
        }
    }
}
