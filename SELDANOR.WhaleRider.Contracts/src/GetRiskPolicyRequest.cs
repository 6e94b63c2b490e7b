/*
 * Identifies the risk policy to retrieve, and marks that identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class GetRiskPolicyRequest
{
    [ContractField("Unique identifier of the risk policy to retrieve", true)]
    public string RiskPolicyId { get; set; } = default!;
}
