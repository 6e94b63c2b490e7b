/*
 * Records one congressional trade for a ticker, extending TimeEventBaseDto with the chamber,
 * reporting name, transaction date, side and a reported amount range.
 */
using SELDANOR.Framework.Common.Types;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.RunTime;
public class CongressTradingEventDto : TimeEventBaseDto
{
    public CongressTradingEventDto()
    {
    }
    public CongressTradingEventDto(Exchange exchange, string ticker, DateTime occurAt) : base(exchange, ticker, occurAt)
    {
    }

    /// <summary>
    /// CongressChamber, ReportingName and TransactionSide all carry UniqueKey with the same
    /// argument. ReportingName has no SchemaField, so it is not among the schema-tagged values.
    /// </summary>
    [UniqueKey(Int32.MaxValue)]
    [SchemaField("CongressChamber", SchemaStructureKind.SCALAR)]
    [Description("United States Senate or House of Representatives")]
    public CongressChamber CongressChamber { get; set; }

    [UniqueKey(Int32.MaxValue)]
    public string ReportingName { get; set; }
    public DateTime TransactionDate { get; set; }

    [UniqueKey(Int32.MaxValue)]
    [SchemaField("TransactionSide", SchemaStructureKind.SCALAR)]
    [Description("Acquisition or Disposition")]
    public TransactionSide TransactionSide { get; set; }

    /// <summary>
    /// The amount is kept as a minimum and maximum pair of doubles, and nothing here checks that
    /// AmountRangeMin is not above AmountRangeMax.
    /// </summary>
    [SchemaField("AmountRangeMin", SchemaStructureKind.SCALAR)]
    [Description("Amount Range Minimum")]
    public double AmountRangeMin { get; set; }

    [SchemaField("AmountRangeMax", SchemaStructureKind.SCALAR)]
    [Description("Amount Range Maximum")]
    public double AmountRangeMax { get; set; }
}
