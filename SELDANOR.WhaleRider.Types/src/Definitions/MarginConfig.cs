/*
 * Groups the optional margin requirements and financing rates for a simulation.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class MarginConfig
{
    [SchemaField("INITIAL_MARGIN_RATE", kind: SchemaStructureKind.SCALAR, isRequired: false)]
    [Description("Initial margin requirement rate.")]
    public double? InitialMarginRate { get; set; }

    [SchemaField("MAINTENANCE_MARGIN_RATE", kind: SchemaStructureKind.SCALAR, isRequired: false)]
    [Description("Maintenance margin requirement rate.")]
    public double? MaintenanceMarginRate { get; set; }

    /// <summary>
    /// Unlike the two margin rates, this and ShortBorrowRate are non-nullable, so an omitted value
    /// reads as 0 rather than null; for example, a missing short borrow rate reads as a zero rate.
    /// </summary>
    [SchemaField("MARGIN_INTEREST_RATE", kind: SchemaStructureKind.SCALAR, isRequired: false)]
    [Description("Annual broker margin interest rate expressed as a fraction.")]
    public double MarginInterestRate { get; set; }

    [SchemaField("SHORT_BORROW_RATE", kind: SchemaStructureKind.SCALAR, isRequired: false)]
    [Description("Annual stock borrow rate applied to short positions.")]
    public double ShortBorrowRate { get; set; }
}
