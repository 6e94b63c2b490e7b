/*
 * Holds one dividend for a ticker as a time event. The adjusted and raw amounts are schema-tagged,
 * while the record, payment and declaration dates are plain DateTime fields.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.RunTime;
public class DividendEventDto : TimeEventBaseDto, ITickerEvent, IEvent
{
    public DividendEventDto()
    {
    }
    public DividendEventDto(Exchange exchange, string ticker, DateTime occurAt) : base(exchange, ticker, occurAt)
    {
    }

    [SchemaField("AdjDividend", SchemaStructureKind.SCALAR)]
    [Description("Adjusted Dividend")]
    public double AdjDividend { get; set; }

    [SchemaField("Dividend", SchemaStructureKind.SCALAR)]
    [Description("Dividend")]
    public double Dividend { get; set; }
    /// <summary>
    /// These dates have no SchemaField and no constructor sets them, so each reads
    /// DateTime.MinValue until assigned.
    /// </summary>
    public DateTime RecordDate { get; set; }
    public DateTime PaymentDate { get; set; }
    public DateTime DeclarationDate { get; set; }
}
