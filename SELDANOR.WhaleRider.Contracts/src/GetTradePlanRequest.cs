/*
 * Identifies the trade plan to retrieve, and marks that identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class GetTradePlanRequest
{
    [ContractField("Unique identifier of the trade plan to retrieve.", true)]
    public string TradePlanId { get; set; } = default!;
}
