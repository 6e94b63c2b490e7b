/*
 * Lists the document kinds and tags each with a description and a precedence from 1 to 5, which is
 * separate from its own underlying value of 0 to 4.
 */
using System.ComponentModel;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Contracts;

public enum DocumentKind
{
    /// <summary>
    /// Precedence follows declaration order here, and reordering the members also shifts their
    /// underlying numeric values.
    /// </summary>
    [FieldPrecedenceAttribute(1)]
    [Description("Defines a trading strategy including indicators, signals, risk and entry/exit criteria.")]
    TRADE_PLAN,

    [FieldPrecedenceAttribute(2)]
    [Description("Defines portfolio-level risk rules.")]
    RISK_POLICY,

    [FieldPrecedenceAttribute(3)]
    [Description("Defines strategy metadata.")]
    STRATEGY,

    [FieldPrecedenceAttribute(4)]
    [Description("Defines simulation settings such as dates and capital.")]
    SIMULATION,

    [FieldPrecedenceAttribute(5)]
    [Description("Defines broker-backed execution settings including the broker account and assigned strategies.")]
    BROKER_EXECUTION
}
