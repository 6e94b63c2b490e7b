/*
 * Holds one daily short sale volume record for a ticker, extending TimeEventBaseDto with a trade
 * report date and three schema-tagged quantities.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.RunTime;
public class DailyShortEventDto : TimeEventBaseDto, IFinraEvent, ITickerEvent, IEvent
{
    public DailyShortEventDto()
    {
    }
    public DailyShortEventDto(Exchange exchange, string ticker, DateTime occurAt) : base(exchange, ticker, occurAt)
    {
    }

    /// <summary>
    /// TradeReportDate is not schema-tagged and is assigned apart from the occurAt given to the
    /// base constructor.
    /// </summary>
    public DateTime TradeReportDate { get; set; }

    [SchemaField("TotalParQuantity", SchemaStructureKind.SCALAR)]
    [Description("Total Par Quantity")]
    public long TotalParQuantity { get; set; }

    [SchemaField("ShortParQuantity", SchemaStructureKind.SCALAR)]
    [Description("Short Par Quantity")]
    public long ShortParQuantity { get; set; }

    /// <summary>
    /// ShortExemptParQuantity is a double, unlike the two long quantities above, so it can hold
    /// fractional values.
    /// </summary>
    [SchemaField("ShortExemptParQuantity", SchemaStructureKind.SCALAR)]
    [Description("Short Exempt Par Quantity")]
    public double ShortExemptParQuantity { get; set; }
}
