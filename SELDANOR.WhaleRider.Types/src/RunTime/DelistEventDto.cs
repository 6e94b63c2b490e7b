/*
 * Marks a ticker's delisting as a time event. DelistedAt is a separate field that both
 * constructors leave at DateTime.MinValue until it is assigned.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Definitions;

namespace SELDANOR.WhaleRider.Types.RunTime;
public class DelistEventDto : TimeEventBaseDto, ITickerEvent, IEvent
{
    public DelistEventDto()
    {
    }
    public DelistEventDto(Exchange exchange, string ticker, DateTime occurAt) : base(exchange, ticker, occurAt)
    {
    }

    public DateTime DelistedAt { get; set; }
}
