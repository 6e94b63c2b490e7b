/*
 * Stores one named broker account: which broker and environment, optional API credentials, and
 * optional margin and financing rates that mirror MarginConfig but are all nullable here.
 */
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class BrokerAccountDto : OrganizationBaseDto
{
    [UniqueKey] public string Name { get; set; } = string.Empty;
    public Broker Broker { get; set; }
    public BrokerEnvironment Environment { get; set; }
    public string? ApiKey { get; set; }
    public string? ApiSecret { get; set; }
    public double? InitialMarginRate { get; set; }
    public double? MaintenanceMarginRate { get; set; }
    public double? MarginInterestRate { get; set; }
    public double? ShortBorrowRate { get; set; }
}
