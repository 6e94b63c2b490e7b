/*
 * Defines a named broker account configuration for an organization, giving the broker, the
 * environment, the API credentials and optional margin and borrow rates.
 */
using SELDANOR.WhaleRider.Types.Definitions;

namespace SELDANOR.WhaleRider.Contracts.System;

public sealed class SetOrganizationBrokerAccountConfigRequest
{
    [ContractField("Unique identifier of the organization that owns this broker account configuration", true)]
    public string OrganizationId { get; set; } = default!;

    [ContractField("Logical name of the broker account configuration", true)]
    public string Name { get; set; } = default!;

    [ContractField("Broker provider (e.g., Alpaca, Simulation)", true)]
    public Broker Broker { get; set; }

    [ContractField("Broker environment (Live, Paper or Simulation)", true)]
    public BrokerEnvironment Environment { get; set; }

    /// <summary>
    /// The credential properties are nullable in type while their attribute marks them required,
    /// and the attribute only records that flag.
    /// </summary>
    [ContractField("API key issued by the broker", true)]
    public string? ApiKey { get; set; } = default!;

    [ContractField("API secret issued by the broker", true)]
    public string? ApiSecret { get; set; } = default!;

    /// <summary>
    /// A null value leaves the margin rate unspecified rather than setting it to zero.
    /// </summary>
    [ContractField("Initial margin requirement rate", false)]
    public double? InitialMarginRate { get; set; }

    [ContractField("Maintenance margin requirement rate", false)]
    public double? MaintenanceMarginRate { get; set; }

    /// <summary>
    /// The rate is given as a fraction, so 0.05 means five percent a year, and null means it was
    /// not supplied.
    /// </summary>
    [ContractField("Annual broker margin interest rate expressed as a fraction", false)]
    public double? MarginInterestRate { get; set; }

    [ContractField("Annual stock borrow rate applied to short positions", false)]
    public double? ShortBorrowRate { get; set; }
}
