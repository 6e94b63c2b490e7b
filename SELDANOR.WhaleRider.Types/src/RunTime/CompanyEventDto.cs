/*
 * Describes a company listing by ticker and exchange, setting its own fields instead of deriving
 * from TimeEventBaseDto, and leaving IpoDate for callers to assign.
 */
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Definitions;

namespace SELDANOR.WhaleRider.Types.RunTime;
public class CompanyEventDto : IdentityDto, ITickerEvent, IEvent
{
    public CompanyEventDto()
    {
    }
    public CompanyEventDto(Exchange exchange, string ticker, DateTime occurAt)
    {
        this.Exchange = exchange;
        this.Ticker = ticker;
        this.OccurAt = occurAt;
        // AcquiredAt is stamped from the UTC clock at construction, independent of the occurAt
        // argument.
        this.AcquiredAt = DateTime.UtcNow;
    }

    [UniqueKey(Int32.MaxValue)]
    public string Ticker { get; set; }
    public Exchange Exchange { get; set; }
    public DateTime OccurAt { get; set; }
    public DateTime AcquiredAt { get; set; }
    public DateTime IpoDate { get; set; }
}
