/*
 * Holds one consolidated short interest report for a ticker as a time event. The settlement date
 * and the schema-tagged position, volume and coverage figures are set after the base constructor
 * runs.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.RunTime;
public class ConsolidatedShortEventDto : TimeEventBaseDto, IFinraEvent, ITickerEvent, IEvent
{
    public ConsolidatedShortEventDto()
    {
    }
    public ConsolidatedShortEventDto(Exchange exchange, string ticker, DateTime occurAt) : base(exchange, ticker, occurAt)
    {
    }

    /// <summary>
    /// SettlementDate has no SchemaField and is separate from the occurAt passed to the base. It
    /// stays DateTime.MinValue until set.
    /// </summary>
    public DateTime SettlementDate { get; set; }

    [SchemaField("PreviousShortPositionQuantity", SchemaStructureKind.SCALAR)]
    [Description("Previous Short Position Quantity")]
    public long PreviousShortPositionQuantity { get; set; }

    [SchemaField("CurrentShortPositionQuantity", SchemaStructureKind.SCALAR)]
    [Description("Current Short Position Quantity")]
    public long CurrentShortPositionQuantity { get; set; }

    /// <summary>
    /// ChangePreviousNumber, ChangePercent and DaysToCoverQuantity are stored, not computed from
    /// the quantities around them. Because they are non-nullable, each reads 0 when never set.
    /// </summary>
    [SchemaField("ChangePreviousNumber", SchemaStructureKind.SCALAR)]
    [Description("Change in Short Position")]
    public long ChangePreviousNumber { get; set; }

    [SchemaField("ChangePercent", SchemaStructureKind.SCALAR)]
    [Description("Change Percent")]
    public double ChangePercent { get; set; }

    [SchemaField("AverageDailyVolumeQuantity", SchemaStructureKind.SCALAR)]
    [Description("Average Daily Volume")]
    public long AverageDailyVolumeQuantity { get; set; }

    [SchemaField("DaysToCoverQuantity", SchemaStructureKind.SCALAR)]
    [Description("Days to Cover")]
    public double DaysToCoverQuantity { get; set; }
}
