/*
 * Lists three execution environments with field precedence 1 to 3: live with real capital, paper
 * with simulated capital on live data, and offline simulation. Its SIMULATION member is separate
 * from Broker.SIMULATION.
 */
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions;

public enum BrokerEnvironment
{
    [System.ComponentModel.Description("Live trading environment using real capital and real market execution")]
    [FieldPrecedence(1)]
    LIVE,

    [System.ComponentModel.Description("Paper trading environment using simulated capital with live market data")]
    [FieldPrecedence(2)]
    PAPER,

    [System.ComponentModel.Description("Full simulation environment for backtesting and offline strategy evaluation")]
    [FieldPrecedence(3)]
    SIMULATION,
}
