/*
 * Records a stock split for a ticker as a numerator and a denominator. Exchange, ticker and event
 * time come from TimeEventBaseDto, and the ticker argument is passed to the base constructor,
 * which stores it in Ticker.
 */
using System;
using System.ComponentModel;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.RunTime;

public class SplitEventDto : TimeEventBaseDto
{
    public SplitEventDto()
    {
    }

    public SplitEventDto(Exchange exchange, string ticker, DateTime occurAt) : base(exchange, ticker, occurAt)
    {
        
    }

    [SchemaField("Numerator", SchemaStructureKind.SCALAR)]
    [Description("Split Numerator")]
    public double Numerator { get; set; }
    
    [SchemaField("Denominator", SchemaStructureKind.SCALAR)]
    [Description("Split Denominator")]
    public double Denominator { get; set; }

}
