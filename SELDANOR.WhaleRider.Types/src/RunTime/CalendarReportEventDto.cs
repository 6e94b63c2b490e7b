/*
 * Holds one earnings-calendar entry for a ticker: actual and estimated earnings per share as
 * nullable doubles, and actual and estimated revenue as nullable whole numbers. Each value is
 * tagged as a scalar schema field. The constructors only forward to TimeEventBaseDto, and no code
 * compares an actual value with its estimate.
 */
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SELDANOR.WhaleRider.Types.RunTime
{
    public class CalendarReportEventDto : TimeEventBaseDto
    {
        public CalendarReportEventDto() : base()
        {
        }

        public CalendarReportEventDto(Exchange exchange, string ticker, DateTime occurAt)
            : base(exchange, ticker, occurAt)
        {
        }

        /// <summary>
        /// EPS uses double? so fractional values such as 1.25 fit. Revenue below uses long? and
        /// holds only whole amounts.
        /// </summary>
        [SchemaField(nameof(EpsActual), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 3), Description("EPS Actual")]
        public double? EpsActual { get; set; }

        [SchemaField(nameof(EpsEstimated), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 4), Description("EPS Estimated")]
        public double? EpsEstimated { get; set; }

        [SchemaField(nameof(RevenueActual), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 5), Description("Revenue Actual")]
        public long? RevenueActual { get; set; }

        [SchemaField(nameof(RevenueEstimated), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 6), Description("Revenue Estimated")]
        public long? RevenueEstimated { get; set; }
    }
}
