/*
 * Abstract base for events tied to one ticker on an exchange. It sends the event time to
 * TimeStreamEventBaseDto and stores the exchange and ticker itself.
 */
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Definitions;

namespace SELDANOR.WhaleRider.Types.RunTime;

/// <summary>
/// Basisklasse für AnalyseEventTickerDtos
/// </summary>
public abstract class TimeEventBaseDto : TimeStreamEventBaseDto, ITickerEvent
{
    public TimeEventBaseDto()
    {
        
    }

    public TimeEventBaseDto(Exchange exchange, string symbol, DateTime occurAt) : base(occurAt)
    {
        Exchange = exchange;
        // The parameter named symbol ends up in Ticker, which is the field marked as a key.
        Ticker = symbol;
    }

    public Exchange Exchange { get; set; }
    [UniqueKey(1)]
    public string Ticker { get; set; }
}
