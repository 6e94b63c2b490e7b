/*
 * Holds one price bar for a ticker: open, low, high, close and volume, plus the security type and
 * bar interval. The type and interval take UniqueKey positions 2 and 3 and are hidden from
 * property browsing. The price fields are non-nullable doubles, so an unset bar reads as zeros
 * rather than null, and no code checks that Low is at or below High.
 */
using SELDANOR.Framework.Common.Types;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SELDANOR.WhaleRider.Types.RunTime
{
    public class CandleStickEventDto : TimeEventBaseDto
    {
        public CandleStickEventDto() : base()
        {
            
        }
        
        public CandleStickEventDto(Exchange exchange, string ticker, DateTime occurAt) : base(exchange, ticker, occurAt)
        {

        }

        /// <summary>
        /// Browsable(false) keeps this from being listed by System.ComponentModel property
        /// displays, while DataMember still includes it.
        /// </summary>
        [UniqueKey(2), DataMember, Description("Security Type"), Browsable(false)]
        public Security SecurityType { get; set; } 

        [UniqueKey(3), DataMember, Browsable(false)]
        public Interval Interval { get; set; }

        [SchemaField(nameof(Open), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 3), Description("Open")]
        public double Open { get; set; }

        /// <summary>
        /// Low takes order 4, ahead of High at 5, so the declared order is open, low, high, close
        /// rather than open, high, low, close.
        /// </summary>
        [SchemaField(nameof(Low), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 4), Description("Low")]
        public double Low { get; set; }

        [SchemaField(nameof(High), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 5), Description("High")]
        public double High { get; set; }

        [SchemaField(nameof(Close), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 6), Description("Close")]
        public double Close { get; set; }

        [SchemaField(nameof(Volume), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 7), Description("Volume")]
        public double Volume { get; set; }
    }
}
