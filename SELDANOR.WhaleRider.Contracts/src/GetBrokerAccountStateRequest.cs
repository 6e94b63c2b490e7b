/*
 * Identifies the broker account whose current state is retrieved, and its only field, the account
 * identifier, is marked required.
 */
using SELDANOR.WhaleRider.Types.Definitions;

namespace SELDANOR.WhaleRider.Contracts;

public sealed class GetBrokerAccountStateRequest
{
    [ContractField("Unique identifier of the broker account whose current state will be retrieved", true)]
    public string BrokerAccountId { get; set; } = default!;
}
