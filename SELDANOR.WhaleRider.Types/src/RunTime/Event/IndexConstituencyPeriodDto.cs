/*
 * Records one span during which a ticker belongs to a market index, keyed by index, ticker and
 * start date; the end date may be null.
 */
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.WhaleRider.Types.Definitions;

namespace SELDANOR.WhaleRider.Types.RunTime.Event;

public class IndexConstituencyPeriodDto : IdentityDto
{
    [UniqueKey] public MarketIndex MarketIndex { get; set; }
    [UniqueKey] public string Ticker { get; set; } = default!;
    [UniqueKey] public DateTime EffectiveFrom { get; set; }
    public DateTime? EffectiveTo { get; set; }
}
