/*
 * Invokes an AWS Lambda function by name and returns its response payload as a UTF-8 string, or
 * null when there is none. The argument dictionary is wrapped under a body property, so args with
 * a = "1" are sent as {"body":{"a":"1"}}.
 */
using Amazon.Lambda;
using Amazon.Lambda.Model;
using Newtonsoft.Json;
using SELDANOR.Framework.Service.Interface;
using System.Text;

namespace SELDANOR.Framework.Service.Utils.Utils
{
    public class LambdaRunner : ILambdaRunner
    {
        private readonly AmazonLambdaClient _lambdaClient;

        public LambdaRunner()
        {
            _lambdaClient = new AmazonLambdaClient();
        }

        /// <summary>
        /// Limits each request to the given timeout and, with the default maxErrorRetry of zero,
        /// turns off SDK retries.
        /// </summary>
        public LambdaRunner(TimeSpan timeout, int maxErrorRetry = 0)
        {
            var config = new AmazonLambdaConfig

            {
                Timeout = timeout,
                MaxErrorRetry = maxErrorRetry
            };
            _lambdaClient = new AmazonLambdaClient(config);
        }

        public async Task<object> RunAsync(string name, Dictionary<string, string> args)
        {
            var payload = new
            {
                body = args
            };
            var request = new InvokeRequest
            {
                FunctionName = name,
                Payload = JsonConvert.SerializeObject(payload)
            };
            // With the default invocation type, the call waits for the function to finish, and the
            // payload holds its returned result.
            var response = await _lambdaClient.InvokeAsync(request);
            return response.Payload is null
                ? null
                : Encoding.UTF8.GetString(response.Payload.ToArray());
        }
    }
}
