/*
 * Copies the first two visitor arguments, as strings, into an SQS batch entry's message group id
 * and deduplication id.
 */
using Amazon.SQS.Model;

using SELDANOR.Framework.Messaging.Interface;

namespace SELDANOR.Framework.Messaging.Utils
{
    public class AWSMsgRequestFifoVisitor : IMessageRequestVisitor<SendMessageBatchRequestEntry>
    {
        public void Visit(SendMessageBatchRequestEntry messageRequest, params object[] args)
        {
            // Fewer than two arguments make this indexing throw.
            var groupKey = Convert.ToString(args[0]);
            var deduplicationId = Convert.ToString(args[1]);

            messageRequest.MessageGroupId = groupKey;
            messageRequest.MessageDeduplicationId = deduplicationId;
        }
    }
}
