/*
 * Names the brokers a configuration can select, an external brokerage service or the internal
 * simulation, each with a field precedence.
 */
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions;

public enum Broker
{
    [System.ComponentModel.Description("Alpaca brokerage service for live or paper trading")]
    [FieldPrecedence(1)]
    ALPACA,


    [System.ComponentModel.Description("Internal simulation environment for backtesting and strategy validation")]
    [FieldPrecedence(2)]
    SIMULATION,
}
