/*
 * Describes a ticker's listing details: exchange, sector, security type and fund flag. Unlike
 * TimeEventBaseDto subclasses, it derives from IdentityDto and keeps its own time fields, and only
 * Ticker is marked as a unique key.
 */
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Definitions;

namespace SELDANOR.WhaleRider.Types.RunTime;

public class SymbolEventDto : IdentityDto, ITickerEvent 
{
    public SymbolEventDto()
    {
        
    }

    public SymbolEventDto(Exchange exchange, string ticker, DateTime occurAt)
    {
        Exchange = exchange;
        Ticker = ticker;
        OccurAt = occurAt;
        // AcquiredAt takes the UTC clock at construction; the parameterless constructor leaves
        // both it and OccurAt at the DateTime default.
        AcquiredAt = DateTime.UtcNow;
    }
    
    [UniqueKey()]
    public string Ticker { get; set; }

    public Exchange Exchange { get; set; }
    
    public Sector Sector { get; set; }
    
    public Security SecurityType { get; set; }
    
    public bool isFund { get; set; }
    
    public DateTime OccurAt { get; set; }
    
    public DateTime AcquiredAt { get; set; }
    
}
