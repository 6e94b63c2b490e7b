/*
 * Sets an organization's commission rules for one broker as three pairs of method and amount: a
 * base commission, a minimum limit and a maximum limit.
 */
using SELDANOR.WhaleRider.Types.Definitions;

namespace SELDANOR.WhaleRider.Contracts.System;

public sealed class SetOrganizationBrokerCommissionConfigRequest
{
    [ContractField("Unique identifier of the organization that owns this broker commission configuration", true)]
    public string OrganizationId { get; set; } = default!;

    /// <summary>
    /// The default! on this enum property gives its zero member, not null.
    /// </summary>
    [ContractField("Broker provider for which the commission configuration applies (e.g., InteractiveBrokers, Alpaca)", true)]
    public Broker Broker { get; set; } = default!;

    /// <summary>
    /// Each method is marked required while its paired amount is optional, and an unset method
    /// takes the enum's zero value.
    /// </summary>
    [ContractField("Commission calculation method for the base commission (e.g., PerShare, Percentage, Fixed)", true)]
    public CommissionMethod FixedMethod { get; set; } = default!;

    /// <summary>
    /// Nullable amounts keep an omitted value distinct from an explicit zero.
    /// </summary>
    [ContractField("Base commission value according to the selected method", false)]
    public double? Fixed { get; set; } = default!;

    [ContractField("Commission calculation method for the minimum commission constraint", true)]
    public CommissionMethod MinimumCommissionMethod { get; set; } = default!;

    [ContractField("Minimum commission amount applied per order or trade", false)]
    public double? MinimumCommission { get; set; } = default!;

    [ContractField("Commission calculation method for the maximum commission constraint", true)]
    public CommissionMethod MaximumCommissionMethod { get; set; } = default!;

    [ContractField("Maximum commission amount applied per order or trade", false)]
    public double? MaximumCommission { get; set; } = default!;
}
