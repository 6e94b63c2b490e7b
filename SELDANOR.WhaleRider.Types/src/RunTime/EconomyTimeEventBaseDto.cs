/*
 * Abstract base for economic indicator events. Its constructor passes occurAt to
 * TimeStreamEventBaseDto and stores the indicator, the only property declared here, which carries
 * UniqueKey(1) and a scalar SchemaField.
 */
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.RunTime
{
    public abstract class EconomyTimeEventBaseDto : TimeStreamEventBaseDto
    {
        public EconomyTimeEventBaseDto() { }

        public EconomyTimeEventBaseDto(EconomicIndicator economicIndicator, DateTime occurAt) : base(occurAt)
        {
            EconomicIndicator = economicIndicator;
        }

        [UniqueKey(1)]
        [SchemaField("EconomicIndicator", SchemaStructureKind.SCALAR)]
        [Description("Economic Indicator")]
        public EconomicIndicator EconomicIndicator { get; set; }

    }
}
