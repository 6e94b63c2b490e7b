/*
 * Runs a message listener as a loop. Starting brings up the health-check service first, logs, then
 * awaits the listener until it ends. Stopping logs, stops the listener and then the health-check
 * service. The health-check service may be null and is then skipped on both paths.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Messaging.Interface;
using Amazon.SQS.Model;

namespace SELDANOR.Framework.Messaging.Utils
{
    public class MessageLoop : IMessageLoop
    {
        private readonly IRSLogger _logger;
        private readonly IMessageListener<ReceiveMessageResponse> _messageListener;
        private IHealthCheckService _healthCheckService;

        public MessageLoop(IRSLogger log, IMessageListener<ReceiveMessageResponse> messageListener, IHealthCheckService healthCheckService)
        {
            _logger = log;
            _messageListener = messageListener;
            _healthCheckService = healthCheckService;
        }

        public async Task StartAsync()
        {
            if (_healthCheckService != null)
                await _healthCheckService.StartAsync();

            await _logger.LogAsync(Common.Types.Interfaces.RSLogLevel.Info, "Start message loop");
            // Awaits the listener's task, so the end-of-loop message is logged only after listening
            // stops or fails.
            await _messageListener.ListenAsync();
            await _logger.LogAsync(Common.Types.Interfaces.RSLogLevel.Info, "Ended Message loop");
        }

        public async Task StopAsync()
        {
            await _logger.LogAsync(RSLogLevel.Info, "Stop message loop");
            // The listener is stopped before the health check, the reverse of the start order.
            await _messageListener.StopAsync();
            if (_healthCheckService != null)
                await _healthCheckService.StopAsync();
        }
    }
}
