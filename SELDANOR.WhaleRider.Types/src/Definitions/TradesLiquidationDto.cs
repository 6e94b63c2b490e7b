/*
 * Records one liquidation request marked unique by principal, broker account, strategy, ticker and
 * submission time. It carries the request's status, its completion time, and counts of the
 * positions open at the start and those liquidated.
 */
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class TradesLiquidationDto : OrganizationBaseDto
{
    [UniqueKey] public string PrincipalId { get; set; } = null!;
    [UniqueKey] public string? BrokerAccountId { get; set; }
    [UniqueKey] public string? StrategyId { get; set; }
    [UniqueKey] public string? Ticker { get; set; }
    [UniqueKey] public DateTime SubmittedAt { get; set; }

    public LiquidationStatus Status { get; set; }

    public DateTime? CompletedAt { get; set; }

    public long OpenPositionsAtStart { get; set; }
    public long LiquidatedPositions { get; set; }
}
