/*
 * Describes commission rules for one broker, pairing each optional amount (fixed, minimum,
 * maximum) with its own CommissionMethod value.
 */
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class BrokerCommissionDto : OrganizationBaseDto
{
    [UniqueKey] public Broker Broker { get; set; }

    public CommissionMethod FixedMethod { get; set; }
    public double? Fixed { get; set; }

    public CommissionMethod MinimumCommissionMethod { get; set; }
    public double? MinimumCommission { get; set; }

    public CommissionMethod MaximumCommissionMethod { get; set; }
    public double? MaximumCommission { get; set; }
}
