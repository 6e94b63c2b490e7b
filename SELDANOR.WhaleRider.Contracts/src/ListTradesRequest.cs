/*
 * Pages through a broker account's trades by offset, so Skip 20 with Limit 10 asks for records 21
 * to 30, and an unset Limit is 0.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class ListTradesRequest
{
    [ContractField("Unique identifier of the broker account whose trades are being retrieved.", true)]
    public string BrokerAccountId { get; set; } = default!;

    [ContractField("Number of records to skip (offset-based pagination)", true)]
    public int Skip { get; set; }

    [ContractField("Maximum number of trades to return", true)]
    public int Limit { get; set; }
}
