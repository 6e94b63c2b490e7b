/*
 * Asks for a broker account's performance over a From to To window, grouped by interval and
 * starting from an initial cash value, and marks every field required.
 */
using SELDANOR.WhaleRider.Types.Definitions;

namespace SELDANOR.WhaleRider.Contracts;

public sealed class GetAccountPerformanceRequest
{
    [ContractField("Unique identifier of the broker account whose configuration will be retrieved", true)]
    public string BrokerAccountId { get; set; } = default!;

    [ContractField(" Aggregation period (daily / weekly / monthly, etc.)", true)]
    public PerformanceInterval GroupInterval { get; init; }

    [ContractField("Account initial cash", true)]
    public double InitialCashValue { get; init; }

    /// <summary>
    /// An unset date holds DateTime.MinValue, and these init-only values cannot change after
    /// construction.
    /// </summary>
    [ContractField("Performance period start", true)]
    public DateTime From { get; init; }

    [ContractField("Performance period end", true)]
    public DateTime To { get; init; }
}
