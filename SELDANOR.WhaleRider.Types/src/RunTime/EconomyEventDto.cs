/*
 * Carries one observed value of an economic indicator, identified through the base class by
 * indicator rather than by exchange and ticker.
 */
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.RunTime
{
    public class EconomyEventDto : EconomyTimeEventBaseDto
    {
        public EconomyEventDto() { }
        public EconomyEventDto(EconomicIndicator economyEventType, DateTime occurAt) : base(economyEventType, occurAt)
        {
        }

        public DateTime Date { get; set; }

        /// <summary>
        /// Value is nullable, so a missing observation stays null instead of reading as 0.
        /// </summary>
        [SchemaField("Value", SchemaStructureKind.SCALAR)]
        [Description("Value")]
        public double? Value { get; set; }
    }
}
